/*
 * Serialises a device task's progress into a fixed 43-byte frame and reads it back. Detransform
 * and Transform share one layout: byte 0, the device Guid at 1–16, the task Guid at 17–32, the
 * type at 33, OnTask at 34 and the progress double at 35–42.
 */
using System;
using System.Buffers;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class CurrentProccessState
    {
        public Guid DeviceId { get; set; }

        public Guid TaskId { get; set; }

        public CommandsType Type { get; set; }

        public bool OnTask { get; set; }

        public double Progress { get; set; }

        /// <summary>
        /// The size adds up as 1 + 16 + 16 + 1 + 1 + 8 = 43; the leading byte is always 70, and the
        /// cast narrows Type to a single byte.
        /// </summary>
        public byte[] Detransform()
        {
            var bytes = new byte[43];
            var deviceBytes = DeviceId.ToByteArray();
            var taskBytes = TaskId.ToByteArray();
            var byteType = new byte[] { (byte)Type };
            var byteOntask = new byte[] { (byte)(OnTask == true ? 1 : 0) };
            var progressBytes = BitConverter.GetBytes(Progress);

            bytes[0] = 70;
            Buffer.BlockCopy(deviceBytes, 0, bytes, 1, deviceBytes.Length);
            Buffer.BlockCopy(taskBytes, 0, bytes, 17, taskBytes.Length);
            Buffer.BlockCopy(byteType, 0, bytes, 33, 1);
            Buffer.BlockCopy(byteOntask, 0, bytes, 34, 1);
            Buffer.BlockCopy(progressBytes, 0, bytes, 35, 8);

            return bytes;
        }

        /// <summary>
        /// Fills this instance in place and skips byte 0, so val must hold at least 43 bytes;
        /// OnTask becomes true only when its byte is exactly 1.
        /// </summary>
        public void Transform(byte[] val)
        {
            var deviceBytes = new byte[16];
            var taskBytes = new byte[16];
            var byteType = new byte[1];
            var byteOntask = new byte[1];
            var progressBytes = new byte[8];

            Buffer.BlockCopy(val, 1, deviceBytes, 0, deviceBytes.Length);
            Buffer.BlockCopy(val, 17, taskBytes, 0, taskBytes.Length);
            Buffer.BlockCopy(val, 33, byteType, 0, 1);
            Buffer.BlockCopy(val, 34, byteOntask, 0, 1);
            Buffer.BlockCopy(val, 35, progressBytes, 0, progressBytes.Length);

            DeviceId = new Guid(deviceBytes);
            TaskId = new Guid(taskBytes);
            Type = (CommandsType)byteType[0];
            OnTask = byteOntask[0] == 1;
            Progress = BitConverter.ToDouble((ReadOnlySpan<byte>)progressBytes);
        }
    }
}
