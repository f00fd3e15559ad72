using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IUserAuthorizationRepository
{
    /// <summary>
    /// All authorizations of one user. The list is empty when there are none.
    /// </summary>
    Task<List<UserAuthorization>> GetByUserId(string userId);
}
