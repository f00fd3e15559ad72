using valdaRia.Domain.Core.Commands;

namespace valdaRia.Domain.Core.Bus;

/// <summary>
/// Sends a command to its single registered handler and returns the handler's result.
/// </summary>
public interface IMediatorHandler
{
    Task<bool> SendCommand<T>(T command) where T : Command;
}
