/*
 * Converts file metadata to and from a flat byte message. The layout is a 16-byte Guid, an 8-byte
 * Int64 size, a 4-byte name length and a 4-byte path length, then the UTF-8 name, the UTF-8 path
 * and, in whatever bytes remain, a UTF-8 error text. Detransform writes this layout and Transform
 * reads it back, so both ends must agree on it and on BitConverter's platform byte order.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class FileMessageTransformer
    {
        public Guid FileId { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }

        public string Path { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// Reads the fixed 32-byte header first, then uses the two length fields to slice out the
        /// name and path, and any bytes after them become Error; a message shorter than 32 bytes
        /// makes the first copies throw.
        /// </summary>
        public static FileMessageTransformer Transform(byte[] message)
        {
            var guidBytes = new byte[16];
            var sizeBytes = new byte[8];
            var lenNameByte = new byte[4];
            byte[] nameBytes = null;
            var lenPathByte = new byte[4];
            byte[] pathBytes = null;
            byte[] errorBytes = null;

            var file = new FileMessageTransformer();

            Buffer.BlockCopy(message, 0, guidBytes, 0, 16);
            Buffer.BlockCopy(message, 16, sizeBytes, 0, 8);
            Buffer.BlockCopy(message, 24, lenNameByte, 0, 4);
            Buffer.BlockCopy(message, 28, lenPathByte, 0, 4);

            file.FileId = new Guid(guidBytes);
            file.Size = BitConverter.ToInt64(sizeBytes, 0);
            var lenName = BitConverter.ToInt32(lenNameByte, 0);
            var lenPath = BitConverter.ToInt32(lenPathByte, 0);
            // Rejects negative lengths and lengths that run past the body; the sum is taken as a
            // long so that two large ints cannot wrap around and pass the check.
            if (lenName < 0 || lenPath < 0 || (long)lenName + lenPath > message.Length - 32)
            {
                throw new ArgumentException("File message lengths exceed the message size.", nameof(message));
            }

            nameBytes = new byte[lenName];
            Buffer.BlockCopy(message, 32, nameBytes, 0, lenName);
            file.Name = System.Text.Encoding.UTF8.GetString(nameBytes);
            if (lenPath != 0)
            {
                pathBytes = new byte[lenPath];
                Buffer.BlockCopy(message, 32 + lenName, pathBytes, 0, pathBytes.Length);
                file.Path = System.Text.Encoding.UTF8.GetString(pathBytes);
            }

            // 24 + lenName + lenPath + 8 is the header plus both strings, so for a 60-byte message
            // with a 5-byte name and a 4-byte path, the last 19 bytes become Error.
            if (message.Length > 24 + lenName + lenPath + 8)
            {
                errorBytes = new byte[message.Length - (24 + lenName + lenPath + 8)];
                Buffer.BlockCopy(message, 24 + lenName + lenPath + 8, errorBytes, 0, errorBytes.Length);
                file.Error = System.Text.Encoding.UTF8.GetString(errorBytes);
            }

            return file;
        }

        /// <summary>
        /// Name must not be null, because UTF8.GetBytes throws on null; a null or empty Path or
        /// Error is written as a zero-length section. For Name "a.txt" and Path "C:/x" with no
        /// error, the message is 24 + 5 + 4 + 0 + 8 = 41 bytes.
        /// </summary>
        public static byte[] Detransform(FileMessageTransformer file)
        {
            var guidBytes = file.FileId.ToByteArray();
            var nameBytes = System.Text.Encoding.UTF8.GetBytes(file.Name);
            var sizeBytes = BitConverter.GetBytes(file.Size);
            var pathBytes = (!string.IsNullOrEmpty(file.Path)) ? System.Text.Encoding.UTF8.GetBytes(file.Path) : new byte[0];
            var errorBytes = (!string.IsNullOrEmpty(file.Error)) ? System.Text.Encoding.UTF8.GetBytes(file.Error) : new byte[0];

            var messageLength = 24 + nameBytes.Length + pathBytes.Length + errorBytes.Length + 8;

            var message = new byte[messageLength];

            Buffer.BlockCopy(guidBytes, 0, message, 0, 16);
            Buffer.BlockCopy(sizeBytes, 0, message, 16, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(nameBytes.Length), 0, message, 24, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(pathBytes.Length), 0, message, 28, 4);
            Buffer.BlockCopy(nameBytes, 0, message, 32, nameBytes.Length);
            if (pathBytes.Length != 0)
            {
                Buffer.BlockCopy(pathBytes, 0, message, 24 + nameBytes.Length + 8, pathBytes.Length);
            }

            if (errorBytes.Length != 0)
            {
                Buffer.BlockCopy(errorBytes, 0, message, 24 + nameBytes.Length + 8 + pathBytes.Length, errorBytes.Length);
            }

            return message;
        }
    }
}
