namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Enums of the signalling (WebRTC) session, used as SignallingEnum.X or through
    /// `using static`.
    /// </summary>
    public static class SignallingEnum
    {
        /// <summary>
        /// Kind of data channel; type 1 is the one in use.
        /// </summary>
        public enum DataChannelType
        {
            Control,
            Data,
            File
        }

        /// <summary>
        /// Input sent over the data channel (same numbers as the remote helper).
        /// </summary>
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
            SendKvmScript = 250,
            SendedNewRecht = byte.MaxValue,
            ChangeTime = 256
        }
    }
}
