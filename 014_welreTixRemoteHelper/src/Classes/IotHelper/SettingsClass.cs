/*
 * Plain settings and start-status classes with properties only; no value is checked, and Formats
 * stays null until assigned.
 */
namespace welreTix.RemoteHelper.Classes.IotHelper;

public class SettingsClass
{
    public int FrameRate { get; set; }
    public bool Audio { get; set; }
    public bool IsProxy { get; set; }
    public int Port { get; set; }
    public bool IsPasswordApplied { get; set; }
    public List<string> Formats { get; set; }
}
public class StartedMessage
{
    public bool IsStarted { get; set; }
    public string ErrorMessage { get; set; }
    public DateTime DateStamp { get; set; }
}
