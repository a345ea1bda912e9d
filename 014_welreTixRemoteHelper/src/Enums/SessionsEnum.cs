namespace welreTix.RemoteHelper.Enums;

public enum SessionsEnum
{
    /// <summary>
    /// Implicit values run from 0 to 10 in order, so inserting a member renumbers the later ones.
    /// </summary>
    Background, NtAdmin, ForeGround, FileTransfer, BackgroundWithFileTransfer, NtAdminWithFileTransfer, ForeGroundWithFileTransfer, GateWayBasicDevice, GateWayBackgroundForBasicDevice, Gateway, Kill
}
