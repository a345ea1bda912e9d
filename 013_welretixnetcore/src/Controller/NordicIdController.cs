/*
 * Public class with only an empty parameterless constructor and no state.
 */
namespace welreTix.netcore.Controller
{
    public class NordicIdController
    {
        public NordicIdController()
        {
        }
    }
}
