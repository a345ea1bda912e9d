namespace welreTix.netcore.Listener.Setters
{
    /// <summary>A receiver of device values (SNMP traps, WMI sensor data): Init checks it can run, Start runs it until the token ends.</summary>
    internal interface ISetter
    {
        event Func<int, Task> UpdateTime;

        Task<bool> Init();

        Task Start(CancellationToken token);

        Task Stop();
    }
}
