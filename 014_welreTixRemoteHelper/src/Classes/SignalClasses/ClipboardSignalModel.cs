/*
 * Converts a clipboard chunk to and from a byte frame with a 25-byte header: byte 0 type, bytes
 * 1-4 part, bytes 5-8 length, bytes 9-24 the Guid, then the data. The byte-array pair uses
 * BitConverter and so follows the machine's byte order, while the memory pair reads and writes
 * little-endian explicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace welreTix.RemoteHelper.Classes.SignalClasses
{
    public class ClipboardSignalModel
    {
        public Guid Id { get; set; }
        public byte Type { get; set; }
        public int Part { get; set; }
        public int Length { get; set; }
        public Memory<byte> Data { get; set; }
        public int Offset { get; internal set; }

        /// <summary>
        /// Allocates 25 plus the data length, e.g. 28 bytes for 3 data bytes, and copies each field
        /// to its fixed offset.
        /// </summary>
        public static byte[] DeTransform(ClipboardSignalModel model)
        {
            byte[] result = new byte[25 + model.Data.Length];
            var typeBuffer = new byte[1];
            byte[] partBuffer = new byte[4];
            var lenBuffer = new byte[4];
            var idBuffer = new byte[16];
            typeBuffer[0] = model.Type;
            var partBuffer2 = BitConverter.GetBytes(model.Part);
            lenBuffer = BitConverter.GetBytes(model.Length);
            idBuffer = model.Id.ToByteArray();
            Buffer.BlockCopy(typeBuffer, 0, result, 0, 1);
            Buffer.BlockCopy(partBuffer2, 0, result, 1, 4);
            Buffer.BlockCopy(lenBuffer, 0, result, 5, 4);
            Buffer.BlockCopy(idBuffer, 0, result, 9, 16);
            Buffer.BlockCopy(model.Data.ToArray(), 0, result, 25, model.Data.Length);
            return result;
        }

        /// <summary>
        /// Writes into caller-supplied memory, which must hold at least 25 + Data.Length bytes; the
        /// part slot gets the total frame size instead of model.Part, e.g. 28 for 3 data bytes. The
        /// returned frame is a copy of the used slice.
        /// </summary>
        public static ReadOnlyMemory<byte> Detransform(ClipboardSignalModel model, Memory<byte> memory)
        {
            int result = 25 + model.Data.Length;

            memory.Span[0] = model.Type;
            
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(memory.Span.Slice(1, 4), result);

            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(memory.Span.Slice(5, 4), model.Length);

            Guid g = model.Id;
            g.TryWriteBytes(memory.Span.Slice(9, 16));
            model.Data.CopyTo(memory.Slice(25));

            return memory.Slice(0, result).ToArray();
        }

        /// <summary>
        /// Input shorter than 25 bytes gives a negative buffer length and throws; everything from
        /// offset 25 on becomes Data.
        /// </summary>
        public static ClipboardSignalModel Transform(byte[] data)
        {
            ClipboardSignalModel model = new ClipboardSignalModel();
            var typeBuffer = new byte[1];
            var partBuffer = new byte[4];
            var lenBuffer = new byte[4];
            var idBuffer = new byte[16];
            var dataBuffer = new byte[data.Length - 1 - 4 - 4 - 16];
            Buffer.BlockCopy(data, 0, typeBuffer, 0, 1);
            Buffer.BlockCopy(data, 1, partBuffer, 0, 4);
            Buffer.BlockCopy(data, 5, lenBuffer, 0, 4);
            Buffer.BlockCopy(data, 9, idBuffer, 0, 16);
            Buffer.BlockCopy(data, 25, dataBuffer, 0, dataBuffer.Length);
            model.Data = dataBuffer;
            model.Type = typeBuffer[0];
            model.Part = BitConverter.ToInt32(partBuffer);
            model.Length = BitConverter.ToInt32(lenBuffer);
            model.Id = new Guid(idBuffer);
            return model;
        }

        /// <summary>
        /// Copies the payload into a new array, so the model holds no reference to the input
        /// memory.
        /// </summary>
        public static ClipboardSignalModel Transform(ReadOnlyMemory<byte> data)
        {
            ClipboardSignalModel model = new ClipboardSignalModel();
            model.Data = data.Slice(25).ToArray();
            model.Type = data.Span[0];
        model.Part = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(data.Span.Slice(1, 4));
            model.Length = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(data.Span.Slice(5, 4));
            model.Id = new Guid(data.Span.Slice(9, 16));
            var c = Convert.ToBase64String(data.ToArray()).Length;
            return model;
        }
    }
}
