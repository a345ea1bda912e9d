/*
 * Describes one session by its numeric id and name, with a boolean state, an optional boolean type
 * and a remote flag.
 */
namespace welreTix.netcore.Data.RemoteObjects.BackGroundModels
{
    public class FullSessionInfo
    {
        public uint SessionId { get; set; }

        public string Name { get; set; }

        public bool State { get; set; }

        public bool? Type { get; set; }

        public bool IsRemote { get; set; }
    }
}
