/*
 * Packs a chunk of file data into a byte frame and unpacks it again. The frame is a 16-byte Guid,
 * one flag byte, a 4-byte size and a 4-byte position, followed by the chunk compressed with
 * Deflate. ConvertToByteArray compresses through Zip and Transform decompresses through Unzip, so
 * the payload in a frame is always in compressed form.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class FileTransformer
    {
        public Guid FileId { get; set; }

        public bool IsLast { get; set; }

        public int Size { get; set; }

        public int Position { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// The payload is everything from byte 25 on, so a frame shorter than 25 bytes gives a
        /// negative array length and throws.
        /// </summary>
        public static FileTransformer Transform(byte[] data)
        {
            var file = new FileTransformer();
            var guidByte = new byte[16];
            var isLastByte = new byte[1];
            var sizeByte = new byte[4];
            var positionBytes = new byte[4];

            var fileBytes = new byte[data.Length - 16 - 1 - 4 - 4];

            Buffer.BlockCopy(data, 0, guidByte, 0, 16);
            Buffer.BlockCopy(data, 16, isLastByte, 0, 1);
            Buffer.BlockCopy(data, 17, sizeByte, 0, 4);
            Buffer.BlockCopy(data, 21, positionBytes, 0, 4);
            Buffer.BlockCopy(data, 25, fileBytes, 0, fileBytes.Length);

            file.FileId = new Guid(guidByte);
            // The flag is inverted: a 0 byte means the last chunk, which matches how
            // ConvertToByteArray encodes it.
            file.IsLast = isLastByte[0] == 0;
            file.Size = BitConverter.ToInt32(sizeByte, 0);
            file.Position = BitConverter.ToInt32(positionBytes, 0);
            file.Data = Unzip(fileBytes);
            return file;
        }

        public static byte[] ConvertToByteArray(FileTransformer file)
        {
            var guidByte = new byte[16];
            var isLastByte = new byte[1];
            var sizeByte = new byte[4];
            var positionBytes = new byte[4];
            byte[] fileBytes = null;
            byte[] message = null;
            guidByte = file.FileId.ToByteArray();
            isLastByte[0] = (byte)((!file.IsLast) ? 1 : 0);
            var size = BitConverter.GetBytes(file.Size);
            positionBytes = BitConverter.GetBytes(file.Position);
            // Size is copied from the property as given; it is not derived from Data or from the
            // compressed length.
            fileBytes = Zip(file.Data);
            message = new byte[25 + fileBytes.Length];
            Buffer.BlockCopy(guidByte, 0, message, 0, 16);
            Buffer.BlockCopy(isLastByte, 0, message, 16, 1);
            Buffer.BlockCopy(size, 0, message, 17, 4);
            Buffer.BlockCopy(positionBytes, 0, message, 21, 4);
            Buffer.BlockCopy(fileBytes, 0, message, 25, fileBytes.Length);
            return message;
        }

        /// <summary>
        /// Disposing the DeflateStream flushes its final block into mems before ToArray reads it,
        /// and ToArray still works after the stream has been closed.
        /// </summary>
        private static byte[] Zip(byte[] data)
        {
            using (var ins = new MemoryStream(data))
            {
                var mems = new MemoryStream();
                using (var gs = new DeflateStream(mems, CompressionLevel.Optimal))
                {
                    gs.Write(ins.ToArray(), 0, (int)ins.Length);
                }

                return mems.ToArray();
            }
        }

        /// <summary>
        /// Any exception raised while decompressing is caught, so damaged input yields only the
        /// bytes produced before the failure, which may be an empty array.
        /// </summary>
        public static byte[] Unzip(byte[] data)
        {
            using (var memoryStream = new MemoryStream(data))
            {
                using (var memsc = new MemoryStream())
                {
                    using (var gz = new DeflateStream(memoryStream, CompressionMode.Decompress))
                    {
                        try
                        {
                            gz.CopyTo(memsc);
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    return memsc.ToArray();
                }
            }
        }
    }
}
