/*
 * Inspects UDP traffic on port 53 and turns the answers in DNS responses into tagged strings,
 * raising ParsedItemDetected with those not reported before. Each packet's header is parsed first;
 * only responses are parsed in full. Each answer record becomes a string, which is paired with the
 * first question's name and checked against a set of pairs already seen, kept across packets.
 * Flash empties that set, while Dispose and Restart toggle the flag that gates all analysis. The
 * TCP and UDP-stream overloads do nothing.
 */
using Microsoft.Extensions.Logging;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule.Dns;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule.Dns.ResourceRecord;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule
{
    internal class DnsModule : IModule, IDisposable
    {
        /// <summary>
        /// Answer and question pairs already reported; it lives across packets until Flash replaces
        /// it.
        /// </summary>
        private HashSet<MappingComparable> _mappings;
        private MappingComparer _comparer;
        /// <summary>
        /// When false, Analyze(UdpPacket) ignores every packet; set by the constructor, Dispose and
        /// Restart.
        /// </summary>
        private bool _started;

        public string Name => "DNS";
        public event EventHandler<object> ParsedItemDetected;

        internal DnsModule(bool started)
        {
            _started = started;
            _mappings = new HashSet<MappingComparable>();
            _comparer = new MappingComparer();
        }

        public void Analyze(UdpPacket udpPacket)
        {
            if (_started)
            {
                // Either port matching lets through traffic in both directions; the header check
                // below then keeps only responses.
                if (udpPacket.DestinationPort == 53 || udpPacket.SourcePort == 53)
                {
                    Header header;
                    try
                    {
                        // A header that fails to parse is logged and the packet is dropped before
                        // the full response parse is tried.
                        header = Header.FromArray(udpPacket.Data);
                    }
                    catch (Exception e)
                    {
                        welreTix.netcore.GlobalData.logger.LogError("Dns Module header ex:" + e.Message);
                        return;
                    }
                    if (header.Response)
                    {
                        Response dns;
                        try
                        {
                            dns = Response.FromArray(udpPacket.Data);
                        }
                        catch (Exception e)
                        {
                            welreTix.netcore.GlobalData.logger.LogError("Dns Module response ex:" + e.Message);
                            return;
                        }
                        if (dns.AnswerRecords != null && dns.AnswerRecords.Count > 0)
                        {
                            // The dedup key uses the first question's name, or an empty string
                            // when there are no questions; so the same address answered for two
                            // different names is reported twice, but only once per name.
                            var strs = ParseRecords(dns.AnswerRecords, dns.Questions.Count > 0 ? dns.Questions.FirstOrDefault()?.Name.ToString() : "");
                            if (strs.Count > 0)
                            {
                                // The list of new answer strings is passed as the sender argument,
                                // with null event data.
                                ParsedItemDetected(strs, null);
                            }
                        }
                    }
                }
            }
        }

        private List<string> ParseRecords(IList<IResourceRecord> answerRecords, string question)
        {
            List<string> answers = new List<string>();

            foreach (var item in answerRecords)
            {
                string answer = GetAnswer(item);
                if (answer != null)
                {
                    if (!Contains(answer, question))
                    {
                        answers.Add(answer);
                    }
                }
            }
            return answers;
        }

        private bool Contains(string answer, string? question)
        {
            MappingComparable mapping = new MappingComparable(answer, question);
            // This goes through the LINQ Contains overload with _comparer, so a match is decided
            // by MappingComparer rather than by the set's own equality.
            if (!_mappings.Contains(mapping, _comparer))
            {
                _mappings.Add(mapping);
                return false;
            }
            else
            {
                return true;
            }
        }

        private string GetAnswer(IResourceRecord item)
        {
            // A and AAAA, CNAME and PTR records get a prefixed string; any other type falls back
            // to the record's own ToString.
            return item.Type switch
            {
                RecordType.A or RecordType.AAAA => "ipAddress:" + (item as IPAddressResourceRecord).IPAddress.ToString(),
                RecordType.CNAME => "CannonicalDomainName:" + (item as CanonicalNameResourceRecord).CanonicalDomainName.ToString(),
                RecordType.PTR => "PointerDomainName:" + (item as PointerResourceRecord).PointerDomainName.ToString(),
                _ => item.ToString(),
            };
        }

        public void Analyze(TcpPacket tcpPacket) { }

        public void Analyze(TcpSession tcpSession) { }

        public void Analyze(UdpStream udpStream) { }

        public void Flash()
        {
            // After this, pairs that were reported before are reported again when they reappear.
            _mappings = new HashSet<MappingComparable>();
        }

        public void Dispose()
        {
            // Only clears the started flag, so Restart can resume analysis with the same seen set.
            _started = false;
        }

        public void Restart()
        {
            _started = true;
        }
    }
}
