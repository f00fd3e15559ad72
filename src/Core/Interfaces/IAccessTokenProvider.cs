using IdentityModel.Client;

namespace valdaRia.Core.Domain.Interfaces;

public interface IAccessTokenProvider
{
    /// <summary>
    /// TokenResponse comes from IdentityModel. Check IsError before reading the token.
    /// </summary>
    Task<TokenResponse> GetAccessToken(CancellationToken cancellationToken);
}
