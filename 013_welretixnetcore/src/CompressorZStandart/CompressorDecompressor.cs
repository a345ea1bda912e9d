using ZstdNet;
using System;

namespace welreTix.netcore.CompressorZStandart
{
    /// <summary>
    /// Provides methods for compressing and decompressing data using an in-memory codec. It uses
    /// static instances to minimize allocation and initialization overhead.
    /// </summary>
    /// <remarks>All methods are static. Returns null if an error occurs during compression or decompression. This
    /// class is suitable for utility-level data processing tasks where simple byte array transformations are
    /// required.</remarks>
    public static class CompressorDecompressor
    {
        /// <summary>
        /// These shared static instances are used by every caller.
        /// </summary>
        private static Compressor _compressor = new Compressor(new CompressionOptions(CompressionOptions.MaxCompressionLevel));
        private static Decompressor _decompressor = new Decompressor();
        public static byte[] Compress(byte[] data)
        {
            try
            {
                return _compressor.Wrap(data);
            }
            catch
            {
                // Null signals failure, so callers must check for it rather than catching
                // exceptions.
                return null;
            }
        }
        public static byte[] Decompress(byte[] data)
        {
            try
            {
                // Int32.MaxValue sets the output size limit so high that it never restricts normal
                // input.
                return _decompressor.Unwrap(data, Int32.MaxValue);
            }
            catch
            {
                return null;
            }
        }




    }
}
