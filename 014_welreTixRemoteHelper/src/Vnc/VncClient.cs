/*
 * Event argument types for a VNC client. DisconnectEventArgs carries an optional exception, which
 * is null when built with the parameterless constructor. FramebufferUpdateEventArgs passes the
 * framebuffer together with the changed rectangles.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Text.Json;
using System.Net.Http;
using System.IO.Compression;


namespace welreTix.RemoteHelper.Vnc
{
    public class DisconnectEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public DisconnectEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public DisconnectEventArgs()
        {

        }
    }

    public class FramebufferUpdateEventArgs : EventArgs
    {
        public Framebuffer Framebuffer { get; private set; }

        public Rectangle[] Rectangles { get; private set; }

        public FramebufferUpdateEventArgs(Framebuffer framebuffer, Rectangle[] rectangles)
        {
            // Both arguments reject null, so handlers can use Framebuffer and Rectangles without
            // checks.
            if (framebuffer == null)
                throw new ArgumentNullException("framebuffer");

            if (rectangles == null)
                throw new ArgumentNullException("rectangles");

            this.Framebuffer = framebuffer;
            this.Rectangles = rectangles;
        }
    }
}
