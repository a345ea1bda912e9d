namespace welreTix.netcore.Data
{
    /// <summary>
    /// The agent's data core, handed to the basic-device watcher; the watcher keeps its data in
    /// GlobalData and calls nothing on it yet.
    /// </summary>
    public interface IDataCore
    {
    }

    /// <summary>
    /// The data core the agent host registers (one per agent).
    /// </summary>
    public class DataCore : IDataCore
    {
    }
}
