namespace valdaRia.Core.Domain.Interfaces;

/// <summary>
/// Each one runs once at start, before the host begins running.
/// </summary>
public interface IRunOnServiceStartup
{
    Task RunAsync();
}
