/*
 * Holds the reference ID, content type and extra text that are serialized into the device QR code.
 */
using System;

namespace welreTix.netcore.Controller
{
    public class QRCodeContentModel
    {
        public Guid ReferenceID { get; set; }

        public QRCodeContentType ContentType { get; set; }

        public string AdditionalInfos { get; set; }
    }
}
