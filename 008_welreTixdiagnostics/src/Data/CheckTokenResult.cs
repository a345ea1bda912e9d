/*
 * Carries the outcome of two token requests, each as a response object plus error text, and
 * formats both as the services section of the report.
 */
using welreTix.diagnostics.WebAPIs;
using System;

namespace welreTix.diagnostics.Data
{
    public class CheckTokenResult
    {
        public AuthResponse HardwareTokenResponse { get; set; }
        public string HardwareTokenErrors { get; set; }
        public TokenResponse welreTixTokenResponse { get; set; }
        public string welreTixTokenErrors { get; set; }
        /// <summary>
        /// A token is shown as "active Token" when its response object exists and its token string
        /// differs from String.Empty; otherwise it shows "no Token". The ma_ lines come from
        /// welreTixTokenResponse and its errors.
        /// </summary>
        public override string ToString()
        {

            string hwToken = "no Token";
            if (HardwareTokenResponse != null)
            {
                if (HardwareTokenResponse.Token != String.Empty)
                {
                    hwToken = "active Token";
                }
            }

            string maToken = "no Token";
            if (welreTixTokenResponse != null)
            {
                if (welreTixTokenResponse.Session.Token != String.Empty)
                {
                    maToken = "active Token";
                }
            }


            return $"| Check Services Result:\n\n > hw_Token: {hwToken}\n > hw_ERRORS:\n{HardwareTokenErrors}\n\n > ma_Token: {maToken}\n > ma_ERRORS:\n{welreTixTokenErrors}";
        }
    }
}
