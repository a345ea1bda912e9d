/*
 * Describes one port entry, with its number, protocol, service name and description, which the
 * constructor sets together.
 */
namespace welreTix.netcore.Data.ObjectConverter
{
    public class PortLookupInfo
    {
        public int Number { get; set; }
        public Protocol Protocol { get; set; }
        public string Service { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The constructor leaves this unset, so it stays null until assigned.
        /// </summary>
        public string[] Match { get; set; }
        public PortLookupInfo(int number, Protocol protocol, string service, string description)
        {
            this.Number = number;
            this.Protocol = protocol;
            this.Service = service;
            this.Description = description;
        }
    }
}
