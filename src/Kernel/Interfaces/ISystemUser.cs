/*
 * Exposes a user's company code, id, name and a bearer token.
 */
namespace valdaRia.Domain.Core.Interfaces;

public interface ISystemUser
{
    string CompanyCode { get; }

    string UserId { get; }

    string Username { get; }

    string GetBearerToken();
}
