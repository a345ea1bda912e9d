/*
 * Describes one input: a button value, an optional integer code, optional X and Y coordinates, and
 * a pressed flag.
 */
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class GesticulationModel
    {
        public SignallingEnum.ButtonEnum Button { get; set; }

        public int? Code { get; set; }

        public double? XCoordinate { get; set; }

        public double? YCoordinate { get; set; }

        public bool IsPressed { get; set; }
    }
}
