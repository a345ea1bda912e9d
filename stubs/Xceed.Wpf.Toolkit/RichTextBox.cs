// Stand-in for Xceed.Wpf.Toolkit.RichTextBox (Xceed WPF toolkit, not served by a registry):
// the WPF rich text box with a Text property that reads and writes the document as RTF,
// or as plain text where the text is no RTF.
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace Xceed.Wpf.Toolkit
{
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public string Text
        {
            get
            {
                var range = new TextRange(Document.ContentStart, Document.ContentEnd);
                using (var stream = new MemoryStream())
                {
                    range.Save(stream, DataFormats.Rtf);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            set
            {
                var range = new TextRange(Document.ContentStart, Document.ContentEnd);
                string text = value ?? string.Empty;
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                {
                    range.Load(stream, text.TrimStart().StartsWith(@"{\rtf") ? DataFormats.Rtf : DataFormats.Text);
                }
            }
        }
    }
}
