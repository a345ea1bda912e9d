/*
 * Reads a fingerprint database text file line by line and builds one OsFingerPrint per block. Each
 * line is routed by its prefix: '#' lines become descriptions, and Class and CPE lines are parsed
 * by GetClass and GetCPE. Each test line (SEQ, OPS, WIN, ECN, T1 to T7, U1, IE) is cut into
 * name=value pairs by GetResponse and GetSeq, with the values handed to FingerPrintValueGather,
 * and stored in a fixed Responses slot. A non-empty line that matches no prefix closes the current
 * block. After the last line, the block still open is kept only if enough of its slots are filled.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.OsModule
{
    public class WrapperOs
    {
        /// <summary>
        /// Thirteen lists of attribute names whose order and contents line up with Responses slots
        /// 0 to 12 as Get fills them, for example O1 to O6 beside OPS in slot 1 and W1 to W6 beside
        /// WIN in slot 2.
        /// </summary>
        List<List<string>> SeqMethods = new List<List<string>>()
        {
            new List<string>
            {
                "SP", "GCD", "ISR", "TI", "CI", "II", "SS", "TS"
            },
            new List<string>
            {
               "O1", "O2", "O3", "O4", "O5", "O6"
            },
            new List<string>
            {
               "W1", "W2", "W3", "W4", "W5", "W6"
            },
            new List<string>
            {
                "R", "DF", "T", "TG", "W", "O", "CC", "Q"
            },
            new List<string>
            {
                 "R", "DF", "T", "TG", "S", "A", "F", "RD", "Q"
            },
             new List<string>
            {
                "R", "DF", "T", "TG", "W", "S", "A", "F", "O", "RD", "Q"
            },

            new List<string>
            {
                "R", "DF", "T", "TG", "W", "S", "A", "F", "O", "RD", "Q"
            },

            new List<string>
            {
                "R", "DF", "T", "TG", "W", "S", "A", "F", "O", "RD", "Q"
            },

            new List<string>
            {
                "R", "DF", "T", "TG", "W", "S", "A", "F", "O", "RD", "Q"
            },

            new List<string>
            {
                "R", "DF", "T", "TG", "W", "S", "A", "F", "O", "RD", "Q"
            },

            new List<string>
            {
                "R", "DF", "T", "TG", "W", "S", "A", "F", "O", "RD", "Q"
            },

            new List<string>
            {
                "R", "DF", "T", "TG", "IPL", "UN", "RIPL", "RID", "RIPCK", "RUCK", "RUD"
            },
            new List<string>
            {
                "R", "DFI", "T", "TG", "CD"
            },

        };

        /// <summary>
        /// File.OpenRead throws if the file cannot be opened. Matching uses StartsWith and the
        /// first branch that fits wins, so the order of the else-if chain decides which slot a line
        /// reaches.
        /// </summary>
        public List<OsFingerPrint> Get(string filename)
        {
            List<OsFingerPrint> outList = new List<OsFingerPrint>();
            // The using blocks close both streams even when parsing throws partway through.
            using (FileStream fileStream = File.OpenRead(filename))
            {
                using (StreamReader stream = new StreamReader(fileStream))
                {
                    // The block being filled is replaced, not cleared, when it closes, so blocks
                    // already added to outList keep their data.
                    OsFingerPrint? fingerPrint = new OsFingerPrint();
                    while (!stream.EndOfStream)
                    {
                        string line = stream.ReadLine();
                        // The text after '#' is trimmed and added to the current block, so '# test
                        // box' becomes 'test box'.
                        if (line.StartsWith("#"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Description.Add(line.Substring(1).Trim());
                        }
                        //Class
                        else if (line.StartsWith("Class"))
                        {
                            // Removes the five characters of 'Class'. GetClass then needs at least
                            // four '|' fields.
                            line = line.Substring(5).Trim();
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.ClassName.Add(GetClass(line));
                        }
                        //CPE
                        else if (line.StartsWith("CPE"))
                        {

                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            // Every 'CPE' in the line is removed, not only the prefix. Entries
                            // that GetCPE rejects with null are skipped.
                            var t = GetCPE(line.Replace("CPE", "").Trim());
                            if (t != null)
                            {
                                fingerPrint.OperationSystems.Add(t);
                            }
                        }

                        else if (line.StartsWith("SEQ"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            // Start index 4 skips the three-letter name and its '('. GetResponse
                            // also drops the last character, so 'SEQ(SP=1%GCD=2)' yields
                            // 'SP=1%GCD=2'.
                            fingerPrint.Responses[0] = GetResponse(line, 4);
                        }
                        else if (line.StartsWith("OPS"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[1] = GetResponse(line, 4);
                        }
                        else if (line.StartsWith("WIN"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[2] = GetResponse(line, 4);
                        }
                        else if (line.StartsWith("ECN"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[3] = GetResponse(line, 4);
                        }
                        else if (line.StartsWith("T1"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            // T tests start at index 3 so that the '(' is skipped along with
                            // "T1". SEQ, OPS, WIN and ECN use 4.
                            fingerPrint.Responses[4] = GetResponse(line, 3);
                        }
                        else if (line.StartsWith("T2"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[5] = GetResponse(line, 3);
                        }
                        else if (line.StartsWith("T3"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[6] = GetResponse(line, 3);
                        }
                        else if (line.StartsWith("T4"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[7] = GetResponse(line, 3);
                        }
                        else if (line.StartsWith("T5"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[8] = GetResponse(line, 3);
                        }
                        else if (line.StartsWith("T5"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[9] = GetResponse(line, 2);
                        }
                        else if (line.StartsWith("T6"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[9] = GetResponse(line, 3);
                        }
                        else if (line.StartsWith("T7"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            fingerPrint.Responses[10] = GetResponse(line, 3);
                        }
                        else if (line.StartsWith("U1"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            // U1 goes to slot 11.
                            fingerPrint.Responses[11] = GetResponse(line, 3);
                        }
                        else if (line.StartsWith("IE"))
                        {
                            if (line.Contains("\n"))
                            {
                                line = line.Replace("\n", "");
                            }
                            // As with the T tests, a two-letter name plus '(' gives start index 3.
                            fingerPrint.Responses[12] = GetResponse(line, 3);
                        }
                        else if (!string.IsNullOrEmpty(line) || line == "\n")
                        {
                            if(fingerPrint.ClassName != null)
                            {
                                outList.Add(fingerPrint);
                            }
                            
                            fingerPrint = new OsFingerPrint();
                        }
                    }

                    // Only the last, unclosed block passes through this filter: it is kept when
                    // more than five of its 15 slots are non-null. For example, SEQ, OPS, WIN,
                    // ECN, T1 and T2 make six slots and pass.
                    if(fingerPrint.Responses.Count( y=> y!=null) > 5)
                    {
                        outList.Add(fingerPrint);
                    }
                }
            }
            return outList;
        }

        /// <summary>
        /// The line must be at least startIndex + 1 characters long or Substring throws, and its
        /// final character is always dropped. Pairs are split on '%', while '|' alternatives inside
        /// a value are left for FingerPrintValueGather.
        /// </summary>
        public List<FingerPrintPacketResponse> GetResponse(string line, int startIndex)
        {
            List<FingerPrintPacketResponse> responses = new List<FingerPrintPacketResponse>();
            if (line.Contains("%"))
            {
                var vals = line.Substring(startIndex, line.Length - startIndex - 1).Split("%");
                foreach (var v in vals)
                {
                    responses.Add(GetSeq(v));
                }
            }
            else
            {
                responses.Add(GetSeq(line.Substring(startIndex, line.Length - startIndex - 1)));
            }
            return responses;
        }

        /// <summary>
        /// A bare name such as 'R' gets a null Val. For 'a=b=c' only 'b' becomes the value.
        /// </summary>
        private FingerPrintPacketResponse GetSeq(string sequence)
        {
            string[] vals = sequence.Split("=");
            if (vals.Length == 1)
            {
                return new FingerPrintPacketResponse() { Name = vals[0] };
            }
            else
            {
                return new FingerPrintPacketResponse() { Name = vals[0], Val = FingerPrintValueGather.Get(vals[1]) };
            }
        }

        /// <summary>
        /// Needs at least four '|' fields or the indexing throws, and an empty field leaves its
        /// property null. A field of only spaces is not empty, so it becomes an empty string.
        /// Example: 'vendor | Linux | 2.6.X | router' gives Firmware 'vendor', OsType 'Linux',
        /// OsVersion ['2','6','X'] and DeviceType 'router'.
        /// </summary>
        private OsClass GetClass(string line)
        {
            var props = line.Split("|");
            OsClass osClass = new OsClass();
            if (!string.IsNullOrEmpty(props[0]))
            {
                osClass.Firmware = props[0].Trim();
            }

            if (!string.IsNullOrEmpty(props[1]))
            {
                osClass.OsType = props[1].Trim();
            }

            if (!string.IsNullOrEmpty(props[2]))
            {
                if (props[2].Contains("."))
                {
                    osClass.OsVersion = props[2].Split(".").Select(y => y.Trim()).ToArray();
                }
                else
                {
                    osClass.OsVersion = [props[2].Trim()];
                }
            }

            if (!string.IsNullOrEmpty(props[3]))
            {
                osClass.DeviceType = props[3].Trim();
            }
            return osClass;
        }

        /// <summary>
        /// Removes every 'cpe:' and splits the rest on ':'. The part code and the vendor are
        /// required, else null is returned, and fewer than two fields make the indexing throw.
        /// Example: 'cpe:/o:vendor:os:2.6' gives part OperationSystem, VendorName 'vendor', Product
        /// 'os' and Version ['2','6']. An unrecognised part code still yields an entry whose
        /// CPEPartOf is null.
        /// </summary>
        private CPE? GetCPE(string line)
        {
            var props = line.Replace("cpe:", "").Trim().Split(":");
            CPE cpe = new CPE();
            if (!string.IsNullOrEmpty(props[0]))
            {
                cpe.CPEPartOf = GetEnum(props[0].Trim());
            }
            else
            {
                return null;
            }

            if (!string.IsNullOrEmpty(props[1]))
            {
                cpe.VendorName = props[1].Trim();
            }
            else
            {
                return null;
            }

            if (props.Length > 2)
            {
                cpe.Product = props[2].Trim();
                if (props.Length > 3)
                {
                    // When the version contains a dot, parsing stops here, so Update, Edition and
                    // Language are read only for an undotted version.
                    if (props[3].Contains("."))
                    {
                        cpe.Version = props[3].Trim().Split(".");
                    }
                    else
                    {
                        cpe.Version = [props[3].Trim()];
                        if (props.Length > 4)
                        {
                            if (props[4].Contains("."))
                            {
                                cpe.Update = props[4].Trim().Split(".");
                            }
                            else
                            {
                                cpe.Update = [props[4].Trim()];
                            }
                            if (props.Length > 5)
                            {
                                cpe.Edition = props[5].Trim();

                                if (props.Length > 6)
                                {
                                    cpe.Language = props[6].Trim();
                                }
                            }
                        }
                    }
                }
            }

            return cpe;
        }
        /// <summary>
        /// Maps the part codes '/o', '/h' and '/a'. Any other code gives null without rejecting the
        /// entry.
        /// </summary>
        private CPEEnum? GetEnum(string line)
        {
            switch (line)
            {
                case "/o":
                    return CPEEnum.OperationSystem;
                case "/h":
                    return CPEEnum.HardwarePlatform;
                case "/a":
                    return CPEEnum.Application;
                default:
                    return null;
            }
        }
    }
}
