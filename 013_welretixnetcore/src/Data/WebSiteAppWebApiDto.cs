/*
 * Four string settings for a web API call: method type, method name, JSON or query text, and a
 * response code. Each property only reads and writes its backing field, so values are stored as
 * given, with no parsing or validation.
 */
namespace welreTix.netcore.Data
{
    public class WebSiteAppWebApiDto
    {
        private string _methodType;
        private string _methodName;
        private string _jsonOrQuery;
        /// <summary>
        /// Kept as text, so a numeric code is compared or parsed elsewhere.
        /// </summary>
        private string _responseCode;

        public string MethodType
        {
            get
            {
                return _methodType;
            }
            set
            {
                _methodType = value;
            }
        }
        public string MethodName
        {
            get
            {
                return _methodName;
            }
            set
            {
                _methodName = value;
            }
        }
        public string JsonOrQuery
        {
            get
            {
                return _jsonOrQuery;
            }
            set
            {
                _jsonOrQuery = value;
            }
        }
        public string ResponseCode
        {
            get
            {
                return _responseCode;
            }
            set
            {
                _responseCode = value;
            }
        }
    }
}
