/*
 * Holds a mainboard's manufacturer, model and serial number as strings.
 */
namespace welreTix.netcore.Data
{
    public class MainboardInfo
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Serialnumber { get; set; }
    }
}
