using ZstdNet;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace welreTix.netcore.CompressorZStandart
{
    /// <summary>
    /// Provides stream-based compression functionality using Zstandard.
    /// </summary>
    /// <remarks>The CompressionsStream class enables writing uncompressed data and automatically compresses
    /// it into a memory stream. It is suitable for scenarios where data must be compressed in-memory before
    /// transmission or storage. The class should be disposed asynchronously after use to ensure all resources are
    /// released. This class is not thread-safe; concurrent access from multiple threads without synchronization may
    /// result in incomplete or corrupted compression.</remarks>
    public class CompressionsStream
    {
        private CompressionStream _compressionsStream;
        private MemoryStream stream;
        /// <summary>
        /// Compressed output collects in the in-memory stream at the highest compression level.
        /// </summary>
        public CompressionsStream()
        {
            stream = new MemoryStream();
            _compressionsStream = new CompressionStream(stream, new CompressionOptions(CompressionOptions.MaxCompressionLevel), bufferSize: 4096);
            
        }

        /// <summary>
        /// Returns false instead of throwing if the compressor rejects the write.
        /// </summary>
        public bool Write(byte[] data)
        {
            try
            {
                _compressionsStream.Write(data);
                return true;
            }
            catch
            {
                return false;
            }


        }

        public bool Write(ReadOnlySpan<byte> data)
        {
            try
            {
                _compressionsStream.Write(data);
                return true;
            }
            catch
            {
                return false;
            }


        }
        public async Task<Stream> Copy()
        {
           
            var resultData = new MemoryStream();
           
            

            await _compressionsStream.FlushAsync();
            var compressed = stream.ToArray();
            await resultData.WriteAsync(compressed, 0, compressed.Length);
            resultData.Seek(0, SeekOrigin.Begin);

           
            return resultData;

        }
        /// <summary>
        /// Data still buffered inside the compression stream is not included until it is flushed or
        /// disposed.
        /// </summary>
        public byte[] GetData()
        {
            return stream.ToArray();
        }
        /// <summary>
        /// Flushes before disposing so buffered compressed data reaches the memory stream; returns
        /// false if any step throws.
        /// </summary>
        public async Task<bool> Dispose()
        {
            if (_compressionsStream != null)
            {
                try
                {
                    await _compressionsStream?.FlushAsync();
                    _compressionsStream?.Dispose();
                    _compressionsStream?.Close();
                    stream?.Close();

                }
                catch
                {
                    return false;
                }


            }
            return true;
        }
    }
}
