/*
 * Carries one received image with its quality value and timestamp.
 */
namespace welreTix.RemoteHelper.Classes.IotHelper;
public class NewImageReceived
{
    public byte[] Image { get; set; }
    public int Quality { get; set; }
    public DateTime DateStamp { get; set; }
}
