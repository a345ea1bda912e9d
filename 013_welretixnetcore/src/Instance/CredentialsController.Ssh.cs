using System.Net.Sockets;
using Renci.SshNet;
using Renci.SshNet.Common;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Instance
{
    public partial class CredentialsController
    {
        /// <summary>
        /// Logs on to the device over SSH with the given account; null when it succeeds.
        /// </summary>
        private async Task<CredentialsErrorEnum?> CreateSsh(string domainName, string userName, string password, string ip)
        {
            var user = string.IsNullOrEmpty(domainName) ? userName : domainName + "\\" + userName;
            using (var client = new SshClient(ip, user, password))
            {
                try
                {
                    await client.ConnectAsync(CancellationToken.None);
                    client.Disconnect();
                    return null;
                }
                catch (SshAuthenticationException)
                {
                    return CredentialsErrorEnum.UserRejection;
                }
                catch (SocketException)
                {
                    return CredentialsErrorEnum.NotAlloud;
                }
                catch (Exception)
                {
                    return CredentialsErrorEnum.UserNotFound;
                }
            }
        }
    }
}
