/*
 * Holds one device report as JSON text, tagged with its report type and a long insert date.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class ReportDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public string ReportJson { get; set; }
        public long InsertDate { get; set; }
        public ReportsType ReportType { get; set; }
    }
}
