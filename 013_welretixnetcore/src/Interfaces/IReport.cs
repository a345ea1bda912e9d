using System.Threading.Tasks;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// One report kind of the report factory; it gives its content as JSON.
    /// </summary>
    public interface IReport
    {
        string GetReportJson();
        /// <summary>
        /// Reports without an asynchronous form give their JSON as it is.
        /// </summary>
        Task<string> GetReportJsonAsync() => Task.FromResult(GetReportJson());
    }
}
