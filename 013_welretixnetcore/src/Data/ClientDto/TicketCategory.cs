/*
 * Ticket categories; Miscellaneous is the zero default and UserDefined is last at 4.
 */
namespace welreTix.netcore.Data.ClientDto
{
    public enum TicketCategory 
    { 
        Miscellaneous, 
        Hardware, 
        Software , 
        Warranty,
        UserDefined
    }
}
