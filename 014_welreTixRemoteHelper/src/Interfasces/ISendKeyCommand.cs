namespace welreTix.RemoteHelper.Interfasces;

/// <summary>
/// Key command sink of a user interaction (IUserInteractivity.Command).
/// </summary>
public interface ISendKeyCommand
{
}
