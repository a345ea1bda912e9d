/*
 * Declares an empty internal class that is visible only inside this assembly.
 */
namespace welreTix.netcore.Data;

internal class OptionalFeatureDto
{
}
