/*
 * A diagnostics report sent as mail, with a subject, a body, named byte attachments, an AuthHash,
 * and the device, customer and reseller ids it belongs to.
 */
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class SendDiagnosticsReportDto
    {
        public string MailSubject { get; set; }
        public string MailContent { get; set; }
        public List<DiagnosticsReportAttachmentDto> Attachments { get; set; }
        public string AuthHash { get; set; }
        public Guid DeviceId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid ResellerId { get; set; }
    }

    public class DiagnosticsReportAttachmentDto
    {
        public string FileName { get; set; }
        public byte[] Bytes { get; set; }
    }
}
