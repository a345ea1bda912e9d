/*
 * Builds argument strings for an external command-line tool and interprets the text it prints
 * back. Deactivate and GetActivated fetch a token from the shared remote client and embed it, with
 * an API number chosen from the current environment, after a -jwt flag. IsDeactivated and
 * IsActivated scan the tool's output, while GetInfo and TransformInfo request JSON device
 * information and parse it into AmtInfo.
 */
using System.Text.Json;
using RestSharp;
using welreTix.netcore;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{
    internal class AMTLeaveController
    {
        public static async Task<string> Deactivate(string pwd)
        {
            var apiType = AMTLeaveController.GetApiType();
            var token = await GlobalData.remoteRestClient.GetToken();
            return $"deactivate -local -api {apiType} -jwt {token}";
        }

        public static bool? IsDeactivated(string data)
        {
            if (data.Contains("msg=\"Error"))
            {
                // The message kept is the trimmed text after the last colon; output with no colon
                // yields the whole trimmed string.
                var error = data.Split(":").LastOrDefault().Trim();
                throw new Exception(error);
            }
            // Returns null rather than false when the status line is absent, so "not confirmed"
            // differs from an error, which throws.
            return data.Contains("msg=\"Status: Device deactivated") ? true : null;
        }

        public static async Task<string> GetActivated(bool isCCM)
        {
            var ccm = isCCM ? "-ccm" : "-acm";
            var apiType = AMTLeaveController.GetApiType();
            var token = await GlobalData.remoteRestClient.GetToken();
            return $"activate -local {ccm} -amtPassword AMT_PASSWORD_PLACEHOLDER -api {apiType} -jwt {token}";
        }


        private static String GetApiType()
        {
            // Environment maps to the -api value: Local gives "0", Preview "1", Productiv "2"; any
            // other state gives "-1".
            switch (GlobalData.CurrentEnviroment)
            {
                case EnviromentState.Local:
                    return "0";
                case EnviromentState.Preview:
                    return "1";
                case EnviromentState.Productiv:
                    return "2";
            }
            return "-1";
        }

        public static bool? IsActivated(string data)
        {
            if (data.Contains("msg=\"Error"))
            {
                var error = data.Split(":").LastOrDefault().Trim();
                throw new Exception(error);
            }
            // A plain substring match on "activated", looser than the full status text
            // IsDeactivated requires.
            return data.Contains("activated") ? true : null;
        }

        public static String GetInfo()
        {
            return $" amtinfo -json";
        }

        public static AmtInfo? TransformInfo(String answer)
        {
            try
            {
                // Malformed JSON throws here and the catch turns it into a logged null.
                var data = System.Text.Json.JsonSerializer.Deserialize<AmtInfo>(answer);

                return data;
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"Transform amt ex:{ex.Message}");
                return null;
            }
        }
    }
}
