/*
 * Reads a file for transfer, either whole or in fixed-size chunks, and compresses each result
 * unless the name contains ".iso" or ".msi". Init opens the file and picks the mode: files under
 * 1,000,000 bytes go in one piece, larger ones in bufferSize chunks. The caller invokes Read
 * repeatedly, and a zero-byte read yields an empty array.
 */
using welreTix.netcore;
using welreTix.netcore.CompressorZStandart;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.IO.Compression;

namespace welreTix.netcore.Controller.RdpController
{
    public class FileWriterControl
    {
        private FileStream _stream;
        private bool _OneTime;
        private long _size;
        private byte[] _buffer;
        public string Name { get; set; }
        public bool IsCompression { get; set; }
        public bool Init(string name, int bufferSize)
        {
            IsCompression = !name.Contains(".iso") && !name.Contains(".msi");
            _buffer = new byte[bufferSize];
            try
            {
                _stream = File.OpenRead(name);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("FileWriterControl init ex:" + ex.Message);
                return false;
            }
            Name = name;
            _size = _stream.Length;
            // Example: a 400,000-byte file sets _OneTime, so Read ignores bufferSize and returns
            // the whole file, while a 5,000,000-byte file is read chunk by chunk.
            _OneTime = _size < 1000000;
            return true;
        }

        public byte[] Read()
        {
            byte[] bytes = null;
            if (_OneTime)
            {
                try
                {
                    // The open handle is released before File.ReadAllBytes reopens the file by
                    // name; _buffer takes the contents, so bytes stays null and _buffer is
                    // returned.
                    _stream.Dispose();
                    _stream.Close();
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("FileWriterControl dispose ex:" + ex.Message);
                    return null;
                }
                try
                {
                    _buffer = File.ReadAllBytes(Name);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("FileWriterControl read all bytes ex:" + ex.Message);
                }
            }
            else
            {
                try
                {
                    int size = _stream.Read(_buffer, 0, _buffer.Length);
                    if (size > 0)
                    {
                        // Last read
                        if (size != _buffer.Length)
                        {
                            // Only the first size bytes are valid, so they go into a right-sized
                            // array; 1,808 bytes left with a 4,096-byte buffer yields 1,808 bytes,
                            // and the stream is then closed.
                            using (MemoryStream ms2 = new MemoryStream())
                            {
                                ms2.Write(_buffer, 0, size);
                                bytes = ms2.ToArray();
                            }
                            try
                            {
                                _stream.Dispose();
                                _stream.Close();
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("FileWriterControl dispose ex:" + ex.Message);
                                return null;
                            }
                        }
                    }
                    else
                    {
                        // The empty array skips compression so the caller can recognise the end.
                        return new byte[0];
                    }

                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("FileWriterControl read ex:" + ex.Message);
                }
            }
            if (IsCompression)
            {
                try
                {
                    // On a full chunk bytes is null, so the shared _buffer is compressed into a
                    // new array.
                    bytes = CompressorDecompressor.Compress(bytes ?? _buffer);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("FileWriterControl compress ex:" + ex.Message);
                    return null;
                }
            }
            else
            {
                // Uncompressed full chunks return _buffer itself, which the next Read overwrites,
                // so the caller must use it first.
                return bytes ?? _buffer;
            }
            return bytes;
        }
    }
}
