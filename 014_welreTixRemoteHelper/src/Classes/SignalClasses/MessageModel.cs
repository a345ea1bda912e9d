/*
 * Declares an internal model class that has no members at all.
 */
namespace welreTix.RemoteHelper.Classes.SignalClasses
{
    class MessageModel
    {
    }
}
