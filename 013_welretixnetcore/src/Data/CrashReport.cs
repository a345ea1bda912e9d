/*
 * Turns a text crash report into typed fields. Transform splits the text at each "/n" and hands
 * fixed positions to one private reader per field. Each reader looks for its label, strips it and
 * converts what remains, and it throws when the label or a required value is missing. Because of
 * that, a caller must treat a failed Transform as leaving the object only partly filled. SetPid is
 * set on its own, apart from Transform.
 */
using System;
using System.Globalization;
using System.Linq;

namespace welreTix.netcore.Data
{
    public class CrashReport
    {
        public string CurrDesktop { get; set; }

        public int Counter { get; set; }

        public string Options { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Path { get; set; }

        public DateTime DateStamp { get; set; }

        public string Details { get; set; }

        public int PrId { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Details starts empty and TimeStamp records the local creation time. DateStamp is set
        /// later, from the report's own date line.
        /// </summary>
        public CrashReport()
        {
            Details = "";
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Needs at least nine fields. Positions 0, 2, 3, 4, 6 and 8 are read, and 1, 5 and 7 are
        /// skipped. The readers run in this order and any one may throw, so properties set before
        /// the failing reader keep their new values.
        /// </summary>
        public void Transform(string rep)
        {
            string[] item = rep.Split("/n");
            if (item.Length > 8)
            {
                Type = GetCrashType(item[0]);
                Counter = GetCounter(item[2]);
                CurrDesktop = GetCurrentDesktop(item[3]);
                DateStamp = GetDate(item[4]);
                Path = GetPath(item[6]);
                GetCmd(item[8]);
            }
            else
            {
                // Reports the actual field count, for example "Length is 5" when the text holds
                // only four separators.
                throw new Exception("Length is " + item.Length.ToString());
            }
        }

        /// <summary>
        /// Sets Name to the first word after the label and Options to everything after the first
        /// space. For "ProcCmdline: app --flag x", Name is "app" and Options is "--flag x". When
        /// there is no space, Options keeps its earlier value.
        /// </summary>
        private void GetCmd(string data)
        {
            if (data.Contains("ProcCmdline:"))
            {
                if (!string.IsNullOrEmpty(data.Replace("ProcCmdline:", "").Trim()))
                {
                    string[] item = data.Replace("ProcCmdline:", "").Trim().Split(" ", 2);
                    Name = item[0];
                    if (item.Length > 1)
                    {
                        Options = item[1];
                    }
                }
                else
                {
                    throw new Exception("No Command");
                }
            }
            else
            {
                throw new Exception("cmd null");
            }
        }

        private string GetPath(string data)
        {
            if (data.Contains("ExecutablePath:"))
            {
                return data.Replace("ExecutablePath:", "").Trim();
            }
            else
            {
                throw new Exception("ExecutablePath not found");
            }
        }

        /// <summary>
        /// Drops the label, takes the first word as the weekday and removes it, then parses month
        /// name, day, time and year with the invariant culture, so month names must be full English
        /// names. An empty date leaves that first word empty and throws. Text that fits neither
        /// format makes ParseExact throw a FormatException.
        /// </summary>
        private DateTime GetDate(string data)
        {
            if (data.Contains("Date:"))
            {
                string date = data.Replace("Date:", "").Trim();
                string day = date.Split(" ", System.StringSplitOptions.None)[0];
                if (!string.IsNullOrEmpty(day))
                {
                    date = date.Replace(day, "").Trim();
                    // The day may follow the month after two spaces or after one space.
                    return DateTime.ParseExact(date, new[] { "MMMM  d HH:mm:ss yyyy", "MMMM d HH:mm:ss yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                }
                else
                {
                    throw new Exception("day of week not found");
                }
            }
            else
            {
                throw new Exception("Date not found");
            }
        }

        /// <summary>
        /// An empty value after the label yields null rather than an error; only a missing label
        /// throws.
        /// </summary>
        private string GetCurrentDesktop(string data)
        {
            if (data.Contains("CurrentDesktop:"))
            {
                string value = data.Replace("CurrentDesktop:", "").Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
                return null;
            }
            else
            {
                throw new Exception("CurrentDesktop not found");
            }
        }

        /// <summary>
        /// Each failure has its own message: label missing, value empty, or value not a whole
        /// number.
        /// </summary>
        private int GetCounter(string data)
        {
            if (data.Contains("CrashCounter:"))
            {
                string value = data.Replace("CrashCounter:", "").Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    if (int.TryParse(value, out int result))
                    {
                        return result;
                    }
                    else
                    {
                        throw new Exception("CrashCounter value not number");
                    }
                }
                else
                {
                    throw new Exception("CrashCounter value not found");
                }
            }
            else
            {
                throw new Exception("CrashCounter not found");
            }
        }

        /// <summary>
        /// As with the desktop reader, an empty problem type becomes null and only a missing label
        /// throws.
        /// </summary>
        private string GetCrashType(string data)
        {
            if (data.Contains("ProblemType:"))
            {
                string name = data.Replace("ProblemType:", "").Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
                return null;
            }
            else
            {
                throw new Exception("ProblemType not found");
            }
        }

        /// <summary>
        /// Leaves PrId unchanged, 0 by default, when the text is not an integer.
        /// </summary>
        public void SetPid(string pid)
        {
            if (int.TryParse(pid, out int number))
            {
                PrId = number;
            }
        }
    }
}
