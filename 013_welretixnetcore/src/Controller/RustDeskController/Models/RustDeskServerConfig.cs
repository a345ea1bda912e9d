/*
 * Settable data for a RustDesk server entry, with optional scoping ids, server and relay
 * addresses, and a key; nothing here checks the values.
 */
using System;

namespace welreTix.netcore.Controller.RustDeskController.Models
{
    public class RustDeskServerConfig
    {
        public Guid Id { get; set; }
        public Guid? MandantId { get; set; }
        public Guid? ResellerId { get; set; }
        public Guid? CustomerId { get; set; }

        public string? ServerAdress { get; set; }
        public string? RelayServerAdress { get; set; }

        public string? ConnectionKey { get; set; }
    }
}
