namespace welreTix.netcore.Controller
{
    /// <summary>
    /// What a QR code refers to; QRCodeContentModel.ReferenceID holds the id of that object.
    /// </summary>
    public enum QRCodeContentType
    {
        device
    }
}
