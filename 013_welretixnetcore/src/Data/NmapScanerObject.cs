/*
 * Declares an empty public class with no properties or behaviour.
 */
namespace welreTix.netcore.Data;

public class NmapScanerObject
{
}
