/*
 * Runs a PowerShell script that was placed in transferScript.txt in the ServiceSecurity folder,
 * binding typed parameters to it. The outcome is recorded as a serialized ReturnInfo in
 * riData.xml. RunPowerShellScript reads the script, converts each
 * DeploymentDataSettingParameterDto into a parameter value, invokes the script in a fresh runspace
 * and passes every hashtable result to SaveResultInfoData. On any exception, the message is
 * written to usersessionlog.txt and saved as a ReturnInfo with code -1. The script file is deleted
 * afterwards unless it was empty.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.Serialization;
namespace welreTix.userSessionHelper.Controller
{
    public static class PowerShellController
    {
        public static void RunPowerShellScript(System.Collections.Generic.List<DeploymentDataSettingParameterDto> parameters)
        {
            string scriptPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"transferScript.txt");
            try
            {
                // Lines are rejoined with \n, so \r\n endings become \n. An empty file yields an
                // empty script, and the method returns early, leaving the file in place.
                string[] allLines = File.ReadAllLines(scriptPath);
                string script = string.Join("\n", allLines);
                Console.WriteLine(script);
                ReturnInfo returnData = null;
                if (string.IsNullOrEmpty(script))
                {
                    return;
                }
                // FullLanguage mode lets the script use the whole language rather than a
                // restricted subset.
                InitialSessionState initial = InitialSessionState.CreateDefault();

                initial.LanguageMode = PSLanguageMode.FullLanguage;

                using (Runspace rsRunspace = RunspaceFactory.CreateRunspace(initial))
                {
                    //Öffne den Raum. Lege den RunspaceState auf "Opened" fest.    
                    rsRunspace.Open();

                    //Erstelle einen PowerShell-Pipeline-Befehl.    
                    PowerShell psPowerShellCommand = PowerShell.Create();

                    //Weise die Runspace-Eigenschaft der PowerShell-Befehlspipeline mit dem neuen Runspace zu.    
                    psPowerShellCommand.Runspace = rsRunspace;

                    //Erstelle einen PowerShell-Befehl.    
                    PSCommand command = new PSCommand();

                    //Füge das Skript hinzu.    
                    command.AddScript(script);

                    if (parameters != null)
                    {
                        foreach (DeploymentDataSettingParameterDto parameter in parameters)
                        {
                            // Types are matched with Contains on the lowercased name, so
                            // "string[]" must be tested before "string", or array parameters would
                            // take the plain string branch. Example: Type "String[]" with Value
                            // "a, b,c" is split on commas and trimmed into {"a","b","c"}. A blank
                            // value gives an empty array.
                            if (!string.IsNullOrWhiteSpace(parameter.Type) && parameter.Type.ToLower().Contains("string[]"))
                            {
                                string[] stringArraValue = !string.IsNullOrWhiteSpace(parameter.Value) ? parameter.Value.Split(',').Select(v => v.Trim()).ToArray() : new string[] { };
                                command.AddParameter(parameter.Name, stringArraValue);
                            }
                            else if (!string.IsNullOrWhiteSpace(parameter.Type) && parameter.Type.ToLower().Contains("string"))
                            {
                                command.AddParameter(parameter.Name, parameter.Value);
                            }
                            else if (parameter.Value.ToLower().Contains("true"))
                            {
                                command.AddParameter(parameter.Name, true);
                            }
                            else if (parameter.Value.ToLower().Contains("false"))
                            {
                                command.AddParameter(parameter.Name, false);
                            }
                            else
                            {
                                command.AddParameter(parameter.Name, parameter.Value);
                            }
                        }
                    }
                    psPowerShellCommand.Commands = command;

                    // Invoke runs the script synchronously. Every Hashtable result overwrites
                    // riData.xml, so only the last one is kept. Other result types are ignored,
                    // and if no hashtable is returned, this run writes no riData.xml.
                    foreach (PSObject result in psPowerShellCommand.Invoke())
                    {
                        if (result.ImmediateBaseObject is Hashtable hashtable)
                        {
                            // Zugriff auf die Ergebnisse
                            returnData = new ReturnInfo();
                            // The casts require ReturnCode to hold a boxed int and ReturnString a
                            // string. Other types throw InvalidCastException, which is recorded
                            // below with code -1.
                            if (hashtable.ContainsKey("ReturnCode"))
                            {
                                returnData.ReturnCode = (int)hashtable["ReturnCode"];
                            }

                            if (hashtable.ContainsKey("ReturnString"))
                            {
                                returnData.ReturnText = (string)hashtable["ReturnString"];
                            }

                            SaveResultInfoData(returnData);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Overwrites the session log with only the exception message, not the stack trace.
                File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"usersessionlog.txt"), ex.Message);
                SaveResultInfoData(new ReturnInfo { ReturnCode = -1, ReturnText = ex.Message });
            }
            // Runs after both success and caught failure, so the script is not left behind for
            // another run. File.Delete does not throw when the file is already gone.
            File.Delete(scriptPath);
        }




        /// <summary>
        /// Save the result data of the script run.
        /// </summary>
        /// <param name="riData"></param>
        /// <returns></returns>
        public static bool SaveResultInfoData(ReturnInfo riData)
        {
            // Overwrites riData.xml with the serialized fields. A missing folder or a write error
            // returns false.
            string rinDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"riData.xml");
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ReturnInfo));

                StreamWriter myWriter = new StreamWriter(rinDataPath);
                xmlSerializer.Serialize(myWriter, riData);
                myWriter.Close();
                myWriter.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// One script parameter, held entirely as strings. Name is the PowerShell parameter name, Value
    /// its text, and Type is used only to choose how Value is converted. Program fills a list of
    /// these from JSON.
    /// </summary>
    public class DeploymentDataSettingParameterDto
    {

        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
    }
}
