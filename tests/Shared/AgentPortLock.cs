namespace welreTix.Tests;

/// <summary>
/// The agent's local event channel is 127.0.0.1:10001. Test projects run in parallel: one that
/// listens there (as the agent) and one whose program sends there would meet, so both hold this
/// cross-process lock while they use the port.
/// </summary>
public static class AgentPortLock
{
    public static IDisposable Take()
    {
        var deadline = DateTime.UtcNow.AddMinutes(15);
        while (true)
        {
            try
            {
                return new FileStream(Path.Combine(Path.GetTempPath(), "welreTix.agentport.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(200);
            }
        }
    }
}
