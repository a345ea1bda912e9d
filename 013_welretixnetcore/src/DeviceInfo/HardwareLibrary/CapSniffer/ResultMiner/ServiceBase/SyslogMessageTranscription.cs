/*
 * Parses one syslog message from raw bytes into its header fields. The constructor converts the
 * bytes to text and reads the <PRI> number through TransformCnt into a facility and a severity. It
 * keeps the one character after '>' as Version. It then cuts the following space-separated fields
 * in order: timestamp, host name, application name, a skipped field and message id. Everything
 * from the next field on becomes Message. Fields that the text ends before stay null.
 */
using System;
using System.Security.Claims;
using System.Text;


namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    internal class SyslogMessageTranscription
    {
        internal Severenity EmType { get; set; }
        internal Fascility Src { get; set; }
        internal string Version { get; set; }
        internal string TimeStamp { get; set; }
        internal string HostName { get; set; }
        internal string AppName { get; set; }
        internal string Ip { get; set; }
        internal string Message { get; set; }

        internal string MessageId { get; set; }

        /// <summary>
        /// Trace for "&lt;34&gt;1 T H A - ID - msg": priority 34 is parsed at the '&gt;', and
        /// Version becomes "1". Spaces 1 to 6 then yield TimeStamp "T", HostName "H", AppName "A",
        /// the skipped "-", MessageId "ID", and Message "- msg", which still holds the field before
        /// the text.
        /// </summary>
        internal SyslogMessageTranscription(byte[] val)
        {
            ReadOnlyMemory<char> message = ByteConverter.ReadString(val).AsMemory();
            int length = 0;
            int lenghtTwo = 0;
            // The scan starts at 1 because index 0 is taken to be the '<' that opens the priority;
            // that character is not checked.
            for (int i = 1; i < message.Length; i++)
            {
                if (message.Span[i] == '>')
                {
                    // The slice starts at 1 and spans i-1 characters, so for "<34>" it takes "34".
                    TransformCnt(message.Span.Slice(1, i - 1));
                    i++;
                    // Text that ends right after '>' leaves every field except the priority unset.
                    if (i >= message.Length)
                    {
                        return;
                    }
                }
                // Only the single character after '>' is kept, so a two-digit version keeps just
                // its first digit.
                if (length == 0 && message.Span[i - 1] == '>')
                {
                    Version = message.Span[i].ToString();
                }
                if (message.Span[i] == ' ')
                {

                    switch (length)
                    {
                        // Space 0 ends the version, and space 4 ends a field that is not stored;
                        // both only move the start of the next field.
                        case 0:
                        case 4:
                            lenghtTwo = i + 1;
                            break;
                        case 1:
                            // The Math.Max(0, …) stops two adjacent spaces from producing a
                            // negative length. Each slice ends at the last character before the
                            // space.
                            TimeStamp = TransformSpan(message.Span.Slice(lenghtTwo, Math.Max(0, i - lenghtTwo)));
                            lenghtTwo = i + 1;
                            break;

                        case 2:
                            HostName = TransformSpan(message.Span.Slice(lenghtTwo, Math.Max(0, i - lenghtTwo)));
                            lenghtTwo = i + 1;
                            break;

                        case 3:
                            AppName = TransformSpan(message.Span.Slice(lenghtTwo, Math.Max(0, i - lenghtTwo)));
                            lenghtTwo = i + 1;
                            break;
                        case 5:
                            MessageId = TransformSpan(message.Span.Slice(lenghtTwo, Math.Max(0, i - lenghtTwo)));
                            lenghtTwo = i + 1;
                            break;
                        case 6:
                            // The message runs to the end of the text, so later spaces do not
                            // split it further, and the return stops the scan.
                            Message = TransformSpan(message.Span.Slice(lenghtTwo, message.Length - lenghtTwo));
                            lenghtTwo = i + 1;
                            return;
                    }
                    length++;

                }
            }

        }

        /// <summary>
        /// Copies the span character by character into a new string; an empty span gives an empty
        /// string.
        /// </summary>
        private string TransformSpan(ReadOnlySpan<char> readOnlySpan)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < readOnlySpan.Length; i++)
            {
                builder.Append(readOnlySpan[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Splits the priority number with the standard base 8. For 34, that gives a
        /// facility of 4 and a severity of 2.
        /// </summary>
        private void TransformCnt(ReadOnlySpan<char> readOnlySpan)
        {
            // A priority that is not an integer leaves Src and EmType at their defaults.
            if (int.TryParse(TransformSpan(readOnlySpan), out int cnt))
            {
                int sevCnt = cnt % 8;
                int fasCnt = cnt / 8;
                // A facility of 16 or more maps to Fascility.Local instead of a cast value.
                if (fasCnt < 16)
                {
                    this.Src = (Fascility)(byte)fasCnt;

                }
                else
                {
                    this.Src = Fascility.Local;
                }
                if (sevCnt < 8)
                {
                    this.EmType = (Severenity)(byte)sevCnt;
                }
            }
        }
    }
}
