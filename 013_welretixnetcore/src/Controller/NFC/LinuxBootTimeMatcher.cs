/*
 * Builds time windows from the system boot time and a stamp stored in the LastStamp file, and
 * finds files changed since a given time. The boot time comes from uptime -s, and LinuxUtils
 * handles reading and writing the stored values.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

namespace welreTix.netcore.Controller.NFC;

internal class LinuxBootTimeMatcher {
    public DateTime[] GetLastTimeStamps() {
        var timestamps = new DateTime[2];
        var rawLast = LinuxUtils.GetFromFileValue("LastStamp", "LastTimeStamp");
        // With no parseable stored stamp, the fallback is boot time minus 25 seconds. If
        // GetStartStamp returns null, .Value throws InvalidOperationException.
        if (!string.IsNullOrEmpty(rawLast) && DateTime.TryParse(rawLast, out var parsedLast))
            timestamps[0] =  parsedLast;
        else
            timestamps[0] =  GetStartStamp().Value.AddSeconds(-25);
        
        timestamps[1] =  GetStartStamp().Value.AddSeconds(-25);
        
        // Stored in round-trip "o" format so that the next call's first element equals this call's
        // second. For example, a boot at 08:00:00 stores 07:59:35.
        LinuxUtils.SetIntoFile("LastStamp", "LastTimeStamp", timestamps[1].ToString("o"));
        return timestamps;
    }
    
    public DateTime? GetState() {
        
        // Reads the LastDateTimeStamp key and returns null when it is absent or cannot be parsed.
        var raw = LinuxUtils.GetFromFileValue("LastStamp", "LastDateTimeStamp");
        return !string.IsNullOrEmpty(raw) && DateTime.TryParse(raw, out var parsed) ? parsed : null;
    }
    
    public List<string> GetFiles(string path, string search, DateTime time) {
        
        var files = LinuxUtils.GetFiles(path);
        if (files.Length == 0) return [];
        
        var list = new List<string>();
        
        // The search text is matched as a substring of the full path. A file qualifies if either
        // its creation time or its last write time is at or after the given time.
        foreach (var file in files.Where(y => y.Contains(search))) {
            var info = new FileInfo(file);
            if (info.CreationTime >= time || info.LastWriteTime >= time) {
                Console.WriteLine("file"+file);
                list.Add(file);
            }
        }
        
        return list;
    }
    
    // Reads the system boot time.
    public DateTime? GetStartStamp() {
        // Parsed with DateTime.TryParse under the current culture; null output or a failed parse
        // gives null.
        var raw = LinuxUtils.GetProcessOutput("uptime", "-s");
        if(raw != null && DateTime.TryParse(raw, out var parsed)) {
            Console.WriteLine("time "+raw);
            return parsed;
        }
        
        else 
            return null;
    }
}
