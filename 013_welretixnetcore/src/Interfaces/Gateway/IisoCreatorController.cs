using System.Threading.Tasks;

namespace welreTix.netcore.Interfaces.Gateway
{
    /// <summary>
    /// Keeps the ISO creator files of a gateway up to date.
    /// </summary>
    public interface IisoCreatorController
    {
        Task UpdateISOCreatorFilesAsync();
    }
}
