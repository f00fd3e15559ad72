using MediatR;

namespace valdaRia.Domain.Core.Commands;

/// <summary>
/// Base of every command; each handler answers whether it succeeded.
/// </summary>
public abstract class Command : IRequest<bool>
{
}
