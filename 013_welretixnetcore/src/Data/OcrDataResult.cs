using System;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// Device identity the agent sends after the OCR/licence script; the backend answers with the
    /// customer values it assigned (CustomerId, GroupId).
    /// </summary>
    public class OcrDataResult
    {
        public DeviceType DeviceTyp { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string DeviceCheckSum { get; set; }
        public TicketIdDto TicketIdDto { get; set; }
        public Guid? CustomerId { get; set; }
        public Guid? GroupId { get; set; }
    }

    /// <summary>
    /// The ticket a result belongs to.
    /// </summary>
    public class TicketIdDto
    {
        public Guid TaskId { get; set; }
    }
}
