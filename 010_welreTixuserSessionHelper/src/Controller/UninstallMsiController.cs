/*
 * Declares an empty controller class with no members.
 */
namespace welreTix.userSessionHelper.Controller
{
    public class UninstallMsiController
    {

    }
}
