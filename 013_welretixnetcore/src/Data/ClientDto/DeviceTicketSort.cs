/*
 * Sort keys for device tickets; Creationdate is value 0, the default.
 */
namespace welreTix.netcore.Data.ClientDto
{
    public enum DeviceTicketSort
    {
        Creationdate,
        Name,
        State,
        LastEdit
    }
}
