/*
 * Internal class holding no members besides an empty parameterless constructor.
 */
namespace welreTix.netcore.Controller
{
	internal class LxTest
	{
		public LxTest()
		{
		}
	}
}
