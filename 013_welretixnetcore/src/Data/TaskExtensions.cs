/*
 * Adds a FireAndForget extension method that can be called on any Task.
 */
using System.Threading.Tasks;

namespace welreTix.netcore.Data
{
    public static partial class TaskExtensions
    {
        public static void FireAndForget(this Task task)
        {
        }
    }
}
