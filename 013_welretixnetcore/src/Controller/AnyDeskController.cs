using welreTix.netcore;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;


namespace welreTix.netcore.Controller
{
    public static class AnyDeskController
    {
        public static string GetAnyDeskData()
        {
            return string.Empty;
        }

        public static string GetAnyDeskDataLinux(string password, string licenseKey = "")
        {
            // 1) Skriptinhalt laden und Platzhalter ersetzen
            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AnyDeskDeployment.sh")) ?? string.Empty;
            script = script
                .Replace("##PASSWORD##", password);

            // CRLF -> LF
            script = script.Replace("\r\n", "\n").Replace("\r", "\n");

            // Shebang sicherstellen
            if (!script.StartsWith("#!"))
                script = "#!/usr/bin/env bash\n" + script;

            // 2) temporäre Skriptdatei in /tmp
            var tmpScriptPath = Path.Combine("/tmp", $"tmp_{Guid.NewGuid():N}.sh");

            // LF schreiben, ohne BOM
            var utf8NoBom = new UTF8Encoding(false);
            try
            {
                File.WriteAllText(tmpScriptPath, script, utf8NoBom);

                // 3) ausführbar machen
                var chmod = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        Arguments = $"-c \"chmod +x {tmpScriptPath}\"",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false
                    }
                };
                chmod.Start();
                chmod.WaitForExit();
                if (chmod.ExitCode != 0)
                {
                    var cmOut = chmod.StandardError.ReadToEnd();
                    GlobalData.logger.Error($"GetAnyDeskDataLinux chmod failed: {cmOut}");
                }

                // 4) ausführen
                var psi = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = tmpScriptPath,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                var proc = new Process { StartInfo = psi };
                proc.Start();

                var output = proc.StandardOutput.ReadToEnd();
                var error = proc.StandardError.ReadToEnd();
                proc.WaitForExit();

                Console.WriteLine("Ausgabe:\n" + output);
                GlobalData.logger.Info($"GetAnyDeskDataLinux output: {output}");
                if (!string.IsNullOrWhiteSpace(error))
                {
                    Console.WriteLine("GetAnyDeskDataLinux Fehler:\n" + error);
                    GlobalData.logger.Error($"GetAnyDeskDataLinux Fehler:\n" + error);
                }

                if (proc.ExitCode == 0)
                {
                    var connectionId = GetNumberFromLastLine(output);
                    return connectionId;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("GetAnyDeskDataLinux: " + exc.Message);
                GlobalData.logger.Error("GetAnyDeskDataLinux: " + exc.Message);
            }
            return string.Empty;
        }
        public static string GetNumberFromLastLine(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "no Result";

            try
            {

                var m = System.Text.RegularExpressions.Regex.Match(text, @"(\d+)\s*\z", System.Text.RegularExpressions.RegexOptions.Singleline);
                if (m.Success) return m.Groups[1].Value;

                var matches = System.Text.RegularExpressions.Regex.Matches(text, @"(?m)^\s*(\d+)\s*$");
                if (matches.Count > 0) return matches[matches.Count - 1].Groups[1].Value;

            }
            catch (Exception)
            {
                // Fehler beim Regex ignorieren, fallback auf vollen String
            }
            return text.ToString();
        }
    }
}
