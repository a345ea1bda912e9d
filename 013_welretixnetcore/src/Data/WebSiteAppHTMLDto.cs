/*
 * Holds one MustContain string in a backing field, read and written unchanged.
 */
namespace welreTix.netcore.Data
{
    public class WebSiteAppHTMLDto
    {
        private string _mustContain;
        public string MustContain
        {
            get
            {
                return _mustContain;
            }
            set
            {
                _mustContain = value;
            }
        }

    }
}
