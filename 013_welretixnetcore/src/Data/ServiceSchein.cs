/*
 * Models a service record for an item. It holds invoice, serial and customer data, a Garantie
 * block, component lines, a distributor, and child ServiceSchein records that form a tree.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class ServiceSchein
    {
        public string ItemNo { get; set; }

        public string InvoiceNo { get; set; }

        public string InvoiceDate { get; set; }
        
        public string ItemDescription { get; set; }

        public string SerialNo { get; set; }

        public string CustomerNo { get; set; }

        public Garantie Garantie { get; set; }

        public List<Componente> Componenten { get; set; }

        public List<ServiceSchein> SubServiceScheine { get; set; }

        public string Supplier { get; set; }

        public ZALRIZADeviceServiceType Type { get; set; }

        public Distributor Distributor { get; set; }

        public string Commission { get; set; }

        public string Systemscheinlink { get; set; }

        /// <summary>
        /// Fills Garantie and both lists with empty objects, so a new record has no null children
        /// until a setter assigns null. Because SubServiceScheine holds the same type, code that
        /// walks it must recurse.
        /// </summary>
        public ServiceSchein()
        {
            Garantie = new Garantie();
            Componenten = new List<Componente>();
            SubServiceScheine = new List<ServiceSchein>();
        }
    }

    /// <summary>
    /// The warranty dates are strings, so any parsing or date comparison happens outside this
    /// class.
    /// </summary>
    public class Garantie
    {
        public string WarrantyCode { get; set; }

        public string WarrantyDescription { get; set; }

        public string WarrantyStartingDate { get; set; }

        public string WarrantyEndingDate { get; set; }

        public bool ZALRIZAItem { get; set; }
    }

    /// <summary>
    /// One component line of the item, with its own item number, line number, serial and
    /// ZALRIZAItem flag.
    /// </summary>
    public class Componente
    {
        public string ItemNo { get; set; }

        public string LineNo { get; set; }

        public string Description { get; set; }

        public string SerialNo { get; set; }

        public bool ZALRIZAItem { get; set; }
    }
}
