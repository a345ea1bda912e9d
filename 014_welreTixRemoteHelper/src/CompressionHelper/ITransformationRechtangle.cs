using System.Drawing;

namespace welreTix.RemoteHelper.CompressionHelper;

/// <summary>
/// The pixels passed to Encode belong to Tile, uncompressed, one int per pixel.
/// </summary>
public interface ITransformationRechtangle
{
    /// <summary>
    /// Gets or sets the rectangle tile to be transformed
    /// </summary>
    Rectangle Tile { get; set; }

    /// <summary>
    /// Encodes the tile into a byte array
    /// </summary>
    /// <param name="pixels">Uncompressed pixels associated with the tile</param>
    byte[] Encode(int[] pixels);
}
