namespace welreTix.remoteHostServer
{
    partial class ThreadController
    {
        /// <summary>
        /// The RDP control. Thrd creates it and puts it on the form.
        /// </summary>
        private AxMSTSCLib.AxMsRdpClient9NotSafeForScripting _rdpConn;
    }
}
