/*
 * Static helpers that turn raw packet bytes into numbers, lines and tokens; SipPacket uses Read
 * and ExtractString to break a message into lines and header fields. The only shared state is a
 * read-only set used as a filter, and the splitters yield lazily over memory slices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    public static class MemoryUtil
    {
        /// <summary>
        /// Reads little-endian base-128 groups from data starting at index 0, seven bits per byte,
        /// until a byte with the high bit clear. The total is added onto start and returned with
        /// the number of bytes used: for example, 0xAC 0x02 gives 44 + (2 &lt;&lt; 7) = 300 plus
        /// start, with size 2.
        /// </summary>
        public static KeyValuePair<long, int> DecodeULE128(byte[] data, long start)
        {
            var result = start;
            int size = 0;
            int i;
            for (i = 0; i < 60; i += 7)
            {
                byte b = data[size];
                result += (long)(b & 127) << i;
                if ((b & 128) == 0)
                {
                    return new KeyValuePair<long, int>(result, size + 1);
                }

                size++;
            }
            // Reached after nine continuation bytes (shifts 0 to 56); a shorter array with no end
            // byte throws IndexOutOfRangeException first.
            return new KeyValuePair<long, int>(-1, 0);
        }


        /// <summary>
        ///  Converts a byte array to a list of lines
        /// </summary>
        /// <param name="readLines"></param>
        /// <returns></returns>
        public static String[] Read(byte[] readLines)
        {
            List<string> result = new List<string>();
            var stright = new StringBuilder();
            for (int i = 0; i < readLines.Length; i++)
            {
                // Each byte is cast straight to a char, so bytes above 0x7F become U+0080–U+00FF.
                if (readLines[i] != 0x0a && readLines[i] != 0x0d)
                {
                    stright.Append((char)readLines[i]);
                }
                else
                {
                    // Only CR ends a line and LF is dropped: "A\r\nB" gives ["A","B"], a lone LF
                    // turns "A\nB" into "AB", and "\r\n\r\n" yields empty lines.
                    if (readLines[i] == 0x000d)
                    {
                        result.Add(stright.ToString());
                        stright.Clear();
                    }

                }
            }
        
            if (stright.Length > 0)
                result.Add(stright.ToString());
            return result.ToArray();

        }

        /// <summary>
        /// Big-endian: {0x01, 0x02} gives 258; with more than four bytes, the leading bytes shift
        /// out.
        /// </summary>
        public static uint ToUInt(byte[] value)
        {
            uint output = 0;
            for (int i = 0; i < value.Length; i++)
            {
                output <<= 8;
                output += value[i];
            }
        
            
            return output;
        }
        /// <summary>
        /// Same loop in 16 bits, so only the last two bytes survive: {0x12, 0x01, 0xBB} gives 443.
        /// </summary>
        public static ushort ToUInt32(byte[] value)
        {
            ushort output =0;
            for(int i = 0; i < value.Length; i++)
            {
                output <<= 8;
                output += value[i];
            }
            return output;
        }
        static readonly HashSet<ushort> GREASE_SET = new HashSet<ushort>(new ushort[]
        {
                0x0a0a,
                0x1a1a,
                0x2a2a,
                0x3a3a,
                0x4a4a,
                0x5a5a,
                0x6a6a,
                0x7a7a,
                0x8a8a,
                0x9a9a,
                0xaaaa,
                0xbaba,
                0xcaca,
                0xdada,
                0xeaea,
                0xfafa,
        });


        /// <summary>
        /// Yields, in order and keeping duplicates, the elements found in GREASE_SET.
        /// </summary>
        public static IEnumerable<ushort> GetGREASETuple(Memory<ushort> memory)
        {
            for (int cnt = 0; cnt < memory.Length; cnt++)
            {
                if (GREASE_SET.Contains(memory.Span[cnt]))
                    yield return memory.Span[cnt];

            }

        }
        /// <summary>
        /// splits a character sequence into parts at the separator
        /// </summary>
        /// <param name="c"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static IEnumerable<ReadOnlyMemory<char>> ExtractString(ReadOnlyMemory<char> c, char separator)
        {
            var indx = 0;
            var length = c.Length;
            // Letting pst reach length flushes the last piece, so "a::b" yields "a", "", "b", and
            // empty input yields one empty slice.
            for (int pst = 0; pst <= length; pst++)
            {
                if (pst == length || c.Span[pst] == separator)
                {
                    yield return c.Slice(indx, pst - indx);
                    indx = pst + 1;
                }
            }
        }
        public static IEnumerable<byte> ExtractUshort(ReadOnlyMemory<char> c, char separator)
        {
            var indx = 0;
            var length = c.Length;
            for (int pst = 0; pst <= length; pst++)
            {
                if (pst == length || c.Span[pst] == separator)
                {
                    // Pieces parsing as 0–255 are yielded, so "1,2,3" gives 1, 2, 3.
                    if (byte.TryParse(c.Slice(indx, pst - indx).Span, out var p))
                    {
                        yield return p;
                        indx = pst + 1;
                    }



                }
            }
        }
        /// <summary>
        /// enum   a  int cov
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int? EnumToInt<TValue>(this TValue value) where TValue : System.Enum
        {
            int? val = null;
            // Only an int-backed enum gives a value; byte- or long-backed enums return null.
            if (typeof(int).IsAssignableFrom(System.Enum.GetUnderlyingType(typeof(TValue))))
            {
                val = (int)(object)value;
            }

            return val;
        }
    }
}
