/*
 * Change status of a WLAN profile: None, New, Updated or Deleted.
 */
namespace welreTix.netcore.Data
{
    public enum IntelvProWlanProfileStatus
    {
        None,
        New,
        Updated,
        Deleted,
    }
}
