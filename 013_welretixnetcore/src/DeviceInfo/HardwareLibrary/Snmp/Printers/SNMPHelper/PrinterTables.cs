namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Printers.SNMPHelper
{
    /// <summary>
    /// Rows of the Printer MIB tables as Methods.DistinctMessages gives them: one dictionary per row,
    /// keyed by column number (and "index"). A column the printer does not show stays null.
    /// </summary>
    public abstract class PrinterRow
    {
        protected PrinterRow(Dictionary<string, string> row)
        {
            Index = Read(row, "index");
        }

        public string Index { get; set; }

        protected static string Read(Dictionary<string, string> row, string column)
        {
            return row.TryGetValue(column, out var value) ? value : null;
        }

        protected static int? ReadInt(Dictionary<string, string> row, string column)
        {
            return int.TryParse(Read(row, column), out int value) ? value : null;
        }
    }

    /// <summary>prtMarkerSuppliesEntry: toner, ink, drums… and their level.</summary>
    public class Supply : PrinterRow
    {
        public Supply(Dictionary<string, string> row) : base(row)
        {
            Type = ReadInt(row, "5");
            Description = Read(row, "6");
            Unit = ReadInt(row, "7");
            MaxCapacity = ReadInt(row, "8");
            Level = ReadInt(row, "9");
        }

        public int? Type { get; set; }
        public string Description { get; set; }
        public int? Unit { get; set; }
        public int? MaxCapacity { get; set; }
        public int? Level { get; set; }
    }

    /// <summary>prtAlertEntry.</summary>
    public class Alert : PrinterRow
    {
        public Alert(Dictionary<string, string> row) : base(row)
        {
            Severity = ReadInt(row, "2");
            Group = ReadInt(row, "4");
            Location = ReadInt(row, "6");
            Code = ReadInt(row, "7");
            Description = Read(row, "8");
            Time = Read(row, "9");
        }

        public int? Severity { get; set; }
        public int? Group { get; set; }
        public int? Location { get; set; }
        public int? Code { get; set; }
        public string Description { get; set; }
        public string Time { get; set; }
    }

    /// <summary>prtInputEntry: a paper tray.</summary>
    public class Input : PrinterRow
    {
        public Input(Dictionary<string, string> row) : base(row)
        {
            Type = ReadInt(row, "2");
            MaxCapacity = ReadInt(row, "9");
            CurrentLevel = ReadInt(row, "10");
            Status = ReadInt(row, "11");
            MediaName = Read(row, "12");
            Name = Read(row, "13");
        }

        public int? Type { get; set; }
        public int? MaxCapacity { get; set; }
        public int? CurrentLevel { get; set; }
        public int? Status { get; set; }
        public string MediaName { get; set; }
        public string Name { get; set; }
    }

    /// <summary>prtOutputEntry: an output bin.</summary>
    public class Output : PrinterRow
    {
        public Output(Dictionary<string, string> row) : base(row)
        {
            Type = ReadInt(row, "2");
            MaxCapacity = ReadInt(row, "4");
            RemainingCapacity = ReadInt(row, "5");
            Status = ReadInt(row, "6");
            Name = Read(row, "7");
        }

        public int? Type { get; set; }
        public int? MaxCapacity { get; set; }
        public int? RemainingCapacity { get; set; }
        public int? Status { get; set; }
        public string Name { get; set; }
    }

    /// <summary>prtConsoleLightEntry: a light of the operator panel.</summary>
    public class ConsoleLight : PrinterRow
    {
        public ConsoleLight(Dictionary<string, string> row) : base(row)
        {
            OnTime = ReadInt(row, "2");
            OffTime = ReadInt(row, "3");
            Color = ReadInt(row, "4");
            Description = Read(row, "5");
        }

        public int? OnTime { get; set; }
        public int? OffTime { get; set; }
        public int? Color { get; set; }
        public string Description { get; set; }
    }

    /// <summary>prtCoverEntry: a door or cover and whether it is open.</summary>
    public class Cover : PrinterRow
    {
        public Cover(Dictionary<string, string> row) : base(row)
        {
            Description = Read(row, "2");
            Status = ReadInt(row, "3");
        }

        public string Description { get; set; }
        public int? Status { get; set; }
    }
}
