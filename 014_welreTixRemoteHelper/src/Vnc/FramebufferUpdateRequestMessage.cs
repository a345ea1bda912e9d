/*
 * Client message that asks for the framebuffer contents in the region given by X, Y, Width and
 * Height. Incremental requests only changed areas. Its members are numbered after MessageType,
 * which is member 0.
 */
using System;


namespace welreTix.RemoteHelper.Vnc
{
    public class FramebufferUpdateRequestMessage : MessageBase
    {
        [MessageMember(1)]
        public bool Incremental { get; set; }

        [MessageMember(2)]
        public UInt16 X { get; set; }

        [MessageMember(3)]
        public UInt16 Y { get; set; }

        [MessageMember(4)]
        public UInt16 Width { get; set; }

        [MessageMember(5)]
        public UInt16 Height { get; set; }

        public FramebufferUpdateRequestMessage() : base((byte)MessageTypes.FramebufferUpdateRequest)
        {
        }
    }
}
