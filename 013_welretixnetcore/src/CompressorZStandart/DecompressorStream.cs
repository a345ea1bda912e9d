using ZstdNet;
using System;
using System.IO;

namespace welreTix.netcore.CompressorZStandart
{
    /// <summary>
    /// Provides methods for reading decompressed data from a compressed input stream using an incremental reading
    /// strategy.
    /// </summary>
    /// <remarks>The DecompressorStream class allows sequential access to decompressed data from a compressed
    /// stream. It tracks the current read position, enabling repeated calls to Read to retrieve successive segments of
    /// decompressed data. This is useful for scenarios where data is processed in chunks rather than loaded all at once.
    /// All methods are thread-unsafe; concurrent access from multiple threads may result in inconsistent state or
    /// corrupted reads. Dispose of the DecompressorStream when finished to release underlying resources.</remarks>
    public class DecompressorStream
    {
        private Stream _stream;
        public DecompressionStream decompression;
        private int _val=0;
        public DecompressorStream(Stream data)
        {
            _stream = new MemoryStream();
            decompression = new DecompressionStream(data);
        } 

       
        /// <summary>
        /// Reads up to the requested number of bytes, stopping early at the end of the stream; _val
        /// advances by the number of bytes actually returned.
        /// </summary>
        public byte[] Read(int number)
        {
           var data = new byte[number];
           int total = 0, n;
            while (total < data.Length && (n = decompression.Read(data, total, data.Length - total)) > 0)
                total += n;
            if (total < data.Length)
                Array.Resize(ref data, total);
           _val += total;
            return data;
        }

        /// <summary>
        /// Copy errors are swallowed, so the returned stream may be empty or hold only part of the
        /// data.
        /// </summary>
        public Stream Copy()
        {
            MemoryStream resultData = new MemoryStream();
            try
            {
                decompression.CopyTo(resultData);
                decompression.Flush();     
            }
            catch
            {

            }
           
            return resultData;
        }

        public void Dispose() 
        {
            decompression.Dispose();
            decompression.Close();
        }
    }
}
