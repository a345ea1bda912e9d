namespace welreTix.RemoteHelper.Enums;

/// <summary>
/// None is last (value 4), so a default ClipBoardEnum is Text.
/// </summary>
public enum ClipBoardEnum
{
    Text,
    Image,
    TextWithImage,
    File,
    None
}
