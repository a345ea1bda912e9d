/*
 * Defines the payload for sending a diagnostics report. It holds the mail subject and body, a list
 * of named attachments carried as raw bytes, an authentication hash, and the device, customer and
 * reseller ids the report belongs to.
 */
using System;
using System.Collections.Generic;

namespace welreTix.diagnostics.Data
{
    public class DiagnosticsReportAttachmentDto
    {
        public string FileName { get; set; }
        public byte[] Bytes { get; set; }
    }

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
}
