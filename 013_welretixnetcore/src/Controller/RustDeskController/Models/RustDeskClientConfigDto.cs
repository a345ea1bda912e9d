/*
 * Data holder for a client ID and password, both settable strings.
 */
namespace welreTix.netcore.Controller.RustDeskController.Models
{
    public class RustDeskClientConfigDto
    {
        public string ClientId { get; set; }
        public string Password { get; set; }
    }
}
