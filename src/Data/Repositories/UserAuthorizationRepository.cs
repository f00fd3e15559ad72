/*
 * Lists every authorization row of one user id; an empty list means the user has none.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class UserAuthorizationRepository : IUserAuthorizationRepository
{
    private readonly ValdaRiaDbContext context;

    public UserAuthorizationRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public Task<List<UserAuthorization>> GetByUserId(string userId) => context.UserAuthorizations.Where(it => it.UserId == userId).ToListAsync();
}
