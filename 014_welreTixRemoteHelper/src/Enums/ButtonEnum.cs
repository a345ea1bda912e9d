namespace welreTix.RemoteHelper.Enums;

public enum ButtonEnum
{
    Right = 0,
    Left = 1,
    Middle = 2,

    VScroll = 3,
    HScroll = 4,
    Keyboard = 5,
    Move = 6,

    CntrlAltDel = 7,

    Resize = 8,
    SendMenu = 9,
    SendPause = 10,
    SendResume = 11,
    SendCustomKeyA = 12,
    SendCustomKeyBS = 13,
    SendCustomKeyDblBs = 14,
    Allscreen = 15,
    NewSize = 16,
    NewScreen = 17,
    NewQuality = 18,
    ClipBoardAvailabilityOn = 19,
    ClipBoardAvailabilityOff = 20,
    ChangedOutgoedMessage = 21,
    ChangedIncommingMessage = 22,
    /// <summary>
    /// Explicit values jump from 22 to 250; SendedNewRecht is 255 and ChangeTime is 256, which does
    /// not fit in a byte.
    /// </summary>
    SendKvmScript = 250,
    SendedNewRecht = byte.MaxValue,
    ChangeTime = 256
}
