/*
 * Converts strings to and from Base64 over UTF-8 bytes, logging each input (and the decoded text)
 * through the shared GlobalData.logger. Both methods catch every exception and return an empty
 * string, so callers cannot tell a failure from an empty result.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Win32;
using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using welreTix.netcore;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller.DeploymentControllerHelper
{
    public class DeploymentControllerStaticHelper
    {
        // https://stackoverflow.com/questions/11743160/how-do-i-encode-and-decode-a-base64-string
        static public string Base64Decode(string base64EncodedData)
        {
            try
            {
                GlobalData.logger.LogInformation("Base64Decode: " + base64EncodedData);
                // Malformed input such as "abc" (length not a multiple of four) throws
                // FormatException and ends in the empty-string return.
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                string decoded = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                GlobalData.logger.LogInformation("Base64Decode: " + decoded);
                return  decoded;
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        static public string Base64Encode(string plainText)
        {
            try
            {
                GlobalData.logger.LogInformation("Base64Encode: " +  plainText);
                // For example "hi" becomes "aGk="; a null input throws inside GetBytes and yields
                // an empty string.
                return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }


    }
}
