/*
 * Reads a printer's state over SNMP and stores it on a BasicData record. GetPrinter calls each
 * table reader in turn. Each reader walks one subtree through GetEntry, groups the returned
 * variables into per-row dictionaries with DistinctMessages, and builds one typed object per row,
 * skipping rows whose constructor throws. The collected lists and the console text are serialized
 * into FeaturesJson. A separate single Get then fills PrinterData with serial, model and firmware
 * strings. Readers return null instead of an empty list when the device gives nothing, so
 * consumers of the JSON and of the lists must expect nulls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Controller.Recognizer.SNMP.Oids;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using Methods = welreTix.netcore.Controller.Recognizer.SNMP.Methods;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Printers.SNMPHelper
{
    /// <summary>
    /// Holds one snapshot of a printer's tables; instances are built only inside GetPrinter and
    /// then serialized, so the property names below become the keys of FeaturesJson and renaming
    /// one changes that JSON.
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// Any of these lists may be null when the matching walk or grouping produced nothing;
        /// Newtonsoft writes such properties as null in the JSON.
        /// </summary>
        public List<Supply> Supplies { get; set; }
        public List<Alert> Alerts { get; set; }
        public List<Input> Inputs { get; set; }
        public List<Output> Outputs { get; set; }
        public List<ConsoleLight> Lights { get; set; }
        public List<Cover> Covers { get; set; }
        /// <summary>
        /// Raw text of the console display buffer, or null when the device did not answer or
        /// answered with no data.
        /// </summary>
        public string ConsoleText { get; set; }

        /// <summary>
        /// Each call below is a separate network round trip, run one after another. The whole
        /// sequence shares one try block, so an exception from any reader skips every later step.
        /// In that case FeaturesJson and PrinterData keep their earlier values, and the same
        /// basicData is still returned.
        /// </summary>
        internal static async Task<BasicData> GetPrinter(BasicData basicData)
        {
            try
            {
                Printer printer = new Printer();
                printer.Supplies = GetSuplies(basicData.Ip, basicData.Version);
                printer.Alerts = GetAlerts(basicData.Ip, basicData.Version);
                printer.Inputs = GetInputs(basicData.Ip, basicData.Version);
                printer.Outputs = GetOutputs(basicData.Ip, basicData.Version);
                printer.Lights = GetConsoleLights(basicData.Ip, basicData.Version);
                printer.Covers = GetCovers(basicData.Ip, basicData.Version);
                printer.ConsoleText = GetConsoleText(basicData.Ip, basicData.Version);
                // Serialization happens only after all seven readers have returned, so
                // FeaturesJson is never written from a half-filled Printer.
                basicData.FeaturesJson = JsonConvert.SerializeObject(printer);
                // PrinterData is read last and outside the JSON; it can be null when the device
                // answers none of the identity OIDs.
                basicData.PrinterData = GetPrinterData(basicData.Ip, basicData.Version);
            }
            catch (Exception x) { Console.WriteLine(x.Message); }
            return basicData;
        }

        /// <summary>
        /// Requests four OIDs in one Get and maps them to serial, model and firmware. Returns null
        /// when there is no answer or none of the three is present. Otherwise every field whose
        /// variable and data are present is set, and the rest are left unset.
        /// </summary>
        static BasePrinterData GetPrinterData(IPEndPoint ip, VersionCode version, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, bool isAes = false)
        {
            List<Variable> getVariables = new List<Variable>();
            // Two alternative serial-number OIDs are requested together; whichever answers is used
            // below.
            getVariables.Add(new Variable(new ObjectIdentifier("1.3.6.1.2.1.43.5.1.1.17.1")));
            getVariables.Add(new Variable(new ObjectIdentifier("1.3.6.1.4.1.1248.1.2.2.1.1.1.5.1")));
            getVariables.Add(new Variable(new ObjectIdentifier("1.3.6.1.2.1.25.3.2.1.3.1")));
            getVariables.Add(new Variable(new ObjectIdentifier("1.3.6.1.2.1.2.2.1.2.1")));
            // The credential arguments are passed as null here, and the authentication and privacy
            // providers are fixed to MD5 and AES regardless of the isAes parameter.
            List<Variable> answers = Methods.Get(getVariables, "public", ip, version, security, userName, null, null, 6000, SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, false);
            if (answers != null && answers.Count > 0)
            {
                // If both serial OIDs answer, the one that appears first in the answer list wins.
                Variable serialNumber = answers.FirstOrDefault(y => y.Id == new ObjectIdentifier("1.3.6.1.2.1.43.5.1.1.17.1") || y.Id == new ObjectIdentifier("1.3.6.1.4.1.1248.1.2.2.1.1.1.5.1"));
                Variable model = answers.FirstOrDefault(y => y.Id == new ObjectIdentifier("1.3.6.1.2.1.25.3.2.1.3.1"));
                Variable firmwarev = answers.FirstOrDefault(y => y.Id == new ObjectIdentifier("1.3.6.1.2.1.2.2.1.2.1"));
                // One present identifier is enough to build an object; for example, a device
                // answering only the model OID yields a BasePrinterData with just DeviceModel set.
                if (serialNumber != null || model != null || firmwarev != null)
                {
                    BasePrinterData printerData = new BasePrinterData();
                    if (serialNumber != null)
                        if (serialNumber.Data != null)
                        {
                            printerData.DeviceSerialNumber = serialNumber.Data.ToString();
                        }
                    if (model != null)
                        if (model.Data != null)
                        {
                            printerData.DeviceModel = model.Data.ToString();
                        }
                    if (firmwarev != null)
                        if (firmwarev.Data != null)
                        {
                            printerData.DeviceFirmWareVersion = firmwarev.Data.ToString();
                        }
                    return printerData;
                }
                else return null;
            }
            else return null;
        }

        /// <summary>
        /// Single Get of the console display buffer. Null is returned for three cases: no answer
        /// list, no variable with that OID (logged), or a variable with null data (not logged).
        /// </summary>
        public static string GetConsoleText(IPEndPoint iP, VersionCode version, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, bool isAes = false)
        {
            List<Variable> answers = Controller.Recognizer.SNMP.Methods.Get(new List<Variable>() { new Variable(new ObjectIdentifier(PrinterOid.PrtConsoleDisplayBufferText)) }, "public", iP, version, security, userName, null, null, 6000, SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, false);
            if (answers != null)
            {
                // Matching is done on the string form of the OID, so it relies on
                // ObjectIdentifier.ToString producing the same dotted text as the constant.
                Variable var = answers.FirstOrDefault(x => x.Id.ToString() == PrinterOid.PrtConsoleDisplayBufferText);
                if (var != null && var.Data != null)
                {
                    return var.Data.ToString();
                }
                else
                {
                    if (var == null)
                    {
                        welreTix.netcore.GlobalData.logger.LogError("printer GetConsoleText variable isnull");
                    }
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the cover table. The two failure logs tell the cases apart: "entries are null"
        /// means the walk returned nothing, and "answers are null" means grouping produced no rows.
        /// </summary>
        public static List<Cover> GetCovers(IPEndPoint iP, VersionCode version, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, bool isAes = false)
        {
            List<Variable> entry = GetEntry(iP, version, PrinterOid.PrtCoverEntry, security, userName, password, priv);
            if (entry != null && entry.Count > 0)
            {
                // DistinctMessages receives both the table and entry OIDs and turns the flat walk
                // result into one dictionary per table row.
                List<Dictionary<string, string>> covers = Controller.Recognizer.SNMP.Methods.DistinctMessages(entry, PrinterOid.PrtCovers, PrinterOid.PrtCoverEntry);
                if (covers != null && covers.Count > 0)
                {
                    List<Cover> coverClasses = new List<Cover>();
                    // A row whose constructor throws is logged together with its dictionary as
                    // JSON and skipped. For example, with 3 grouped rows and one bad row, a list
                    // of 2 covers is returned. If every row fails, the result is an empty,
                    // non-null list.
                    foreach (Dictionary<string, string> x in covers)
                    {
                        Cover cover = null;
                        try
                        {
                            cover = new Cover(x);
                        }
                        catch (Exception e)
                        {
                            welreTix.netcore.GlobalData.logger.LogError("cover constructor ex: " + e.Message + " data" + JsonConvert.SerializeObject(x));
                            continue;
                        }
                        coverClasses.Add(cover);
                    }
                    return coverClasses;
                }
                welreTix.netcore.GlobalData.logger.LogError("cover answers are null");
                return null;
            }
            welreTix.netcore.GlobalData.logger.LogError("cover entries are null");
            return null;
        }

        /// <summary>
        /// Same walk, group and construct sequence as GetCovers, applied to the console light
        /// table.
        /// </summary>
        public static List<ConsoleLight> GetConsoleLights(IPEndPoint iP, VersionCode version, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, bool isAes = false)
        {
            List<Variable> entry = GetEntry(iP, version, PrinterOid.PrtConsoleLightEntry, security, userName, password, priv);
            if (entry != null && entry.Count > 0)
            {
                // Every raw value from the walk is written to the console before grouping; null
                // variables and null data are skipped so ToString cannot throw.
                foreach (Variable x in entry)
                {
                    if (x != null && x.Data != null)
                    {
                        Console.WriteLine(x.Data.ToString());
                    }
                }
                List<Dictionary<string, string>> consoleLights = Controller.Recognizer.SNMP.Methods.DistinctMessages(entry, PrinterOid.PrtConsoleLights, PrinterOid.PrtConsoleLightEntry);
                if (consoleLights != null && consoleLights.Count > 0)
                {
                    List<ConsoleLight> consoleLights1 = new List<ConsoleLight>();
                    foreach (Dictionary<string, string> x in consoleLights)
                    {
                        ConsoleLight consoleLight = null;
                        try
                        {
                            consoleLight = new ConsoleLight(x);
                        }
                        catch (Exception e)
                        {
                            welreTix.netcore.GlobalData.logger.LogError("ConsoleLight constructor ex: " + e.Message + " data" + JsonConvert.SerializeObject(x));
                            continue;
                        }
                        consoleLights1.Add(consoleLight);
                    }
                    return consoleLights1;
                }
                welreTix.netcore.GlobalData.logger.LogError("ConsoleLight answers are null");
                return null;
            }
            welreTix.netcore.GlobalData.logger.LogError("ConsoleLight entries are null");
            return null;
        }

        /// <summary>
        /// Reads the input tray table with the same walk, group and construct sequence; a failed
        /// row is logged and skipped, and the two null cases are logged separately.
        /// </summary>
        public static List<Input> GetInputs(IPEndPoint iP, VersionCode version, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, bool isAes = false)
        {
            List<Variable> entry = GetEntry(iP, version, PrinterOid.PrtInputEntry, security, userName, password, priv);
            if (entry != null && entry.Count > 0)
            {
                List<Dictionary<string, string>> inputs = Controller.Recognizer.SNMP.Methods.DistinctMessages(entry, PrinterOid.PrtInputs, PrinterOid.PrtInputEntry);
                if (inputs != null && inputs.Count > 0)
                {
                    List<Input> inputClasses = new List<Input>();
                    foreach (Dictionary<string, string> x in inputs)
                    {
                        Input input = null;
                        try
                        {
                            input = new Input(x);
                        }
                        catch (Exception e)
                        {
                            welreTix.netcore.GlobalData.logger.LogError("Input constructor ex: " + e.Message + " data" + JsonConvert.SerializeObject(x));
                            continue;
                        }
                        inputClasses.Add(input);
                    }
                    return inputClasses;
                }
                welreTix.netcore.GlobalData.logger.LogError("Input answers are null");
                return null;
            }
            welreTix.netcore.GlobalData.logger.LogError("Input entries are null");
            return null;
        }

        /// <summary>
        /// Private reader for the output table, reached only through GetPrinter; it follows the
        /// same row handling as the public readers.
        /// </summary>
        static List<Output> GetOutputs(IPEndPoint iP, VersionCode version, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, bool isAes = false)
        {
            List<Variable> entry = GetEntry(iP, version, PrinterOid.PrtOutputEntry, security, userName, password, priv);
            if (entry != null && entry.Count > 0)
            {
                List<Dictionary<string, string>> outputs = Controller.Recognizer.SNMP.Methods.DistinctMessages(entry, PrinterOid.PrtOutputs, PrinterOid.PrtOutputEntry);
                if (outputs != null && outputs.Count > 0)
                {
                    List<Output> outputClasses = new List<Output>();
                    foreach (Dictionary<string, string> x in outputs)
                    {
                        Output output = null;
                        try
                        {
                            output = new Output(x);
                        }
                        catch (Exception e)
                        {
                            welreTix.netcore.GlobalData.logger.LogError("Output constructor ex: " + e.Message + " data" + JsonConvert.SerializeObject(x));
                            continue;
                        }
                        outputClasses.Add(output);
                    }
                    return outputClasses;
                }
                welreTix.netcore.GlobalData.logger.LogError("Output answers are null");
                return null;
            }
            welreTix.netcore.GlobalData.logger.LogError("Output entries are null");
            return null;
        }

        /// <summary>
        /// Reads the alert table. The local is named outputs, but it holds the grouped alert rows.
        /// </summary>
        public static List<Alert> GetAlerts(IPEndPoint iP, VersionCode version, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, bool isAes = false)
        {
            List<Variable> entry = GetEntry(iP, version, PrinterOid.PrtAlertEntry, security, userName, password, priv);
            if (entry != null && entry.Count > 0)
            {
                List<Dictionary<string, string>> outputs = Controller.Recognizer.SNMP.Methods.DistinctMessages(entry, PrinterOid.PrtAlerts, PrinterOid.PrtAlertEntry);
                if (outputs != null && outputs.Count > 0)
                {
                    List<Alert> alertClasses = new List<Alert>();
                    foreach (Dictionary<string, string> x in outputs)
                    {
                        Alert alert = null;
                        try
                        {
                            alert = new Alert(x);
                        }
                        catch (Exception e)
                        {
                            welreTix.netcore.GlobalData.logger.LogError("Alert constructor ex: " + e.Message + " data" + JsonConvert.SerializeObject(x));
                            continue;
                        }
                        alertClasses.Add(alert);
                    }
                    return alertClasses;
                }
                welreTix.netcore.GlobalData.logger.LogError("Alert answers are null");
                return null;
            }
            welreTix.netcore.GlobalData.logger.LogError("Alert entries are null");
            return null;
        }

        /// <summary>
        /// Reads the marker supplies table. The resulting Supply objects are the first list
        /// GetPrinter fills.
        /// </summary>
        public static List<Supply> GetSuplies(IPEndPoint iP, VersionCode version, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, bool isAes = false)
        {
            List<Variable> entry = GetEntry(iP, version, PrinterOid.PrtMarkerSuppliesEntry, security, userName, password, priv);
            if (entry != null && entry.Count > 0)
            {
                List<Dictionary<string, string>> supplies = Controller.Recognizer.SNMP.Methods.DistinctMessages(entry, PrinterOid.PrtMarkerSupplies, PrinterOid.PrtMarkerSuppliesEntry);
                if (supplies != null && supplies.Count > 0)
                {
                    List<Supply> supplies1 = new List<Supply>();
                    // Written once per successful grouping, before any Supply is built.
                    Console.WriteLine("c");
                    foreach (Dictionary<string, string> x in supplies)
                    {
                        Supply supply = null;
                        try
                        {
                            // Construction failures are caught per row, so one malformed supply
                            // entry does not discard the others.
                            supply = new Supply(x);
                        }
                        catch (Exception e)
                        {
                            welreTix.netcore.GlobalData.logger.LogError("Supply constructor ex: " + e.Message + " data" + JsonConvert.SerializeObject(x));
                            continue;
                        }
                        supplies1.Add(supply);
                    }
                    return supplies1;
                }
                welreTix.netcore.GlobalData.logger.LogError("Supply answers are null");
                return null;
            }
            welreTix.netcore.GlobalData.logger.LogError("Supply entries are null");
            return null;
        }

        /// <summary>
        /// Shared walk helper for every table reader. It walks everything under the given OID with
        /// community "public" and a 6000 timeout. Unlike GetPrinterData, it passes the caller's
        /// password and priv through.
        /// </summary>
        static List<Variable> GetEntry(IPEndPoint iP, VersionCode version, string variable, SNMPV3Security security = SNMPV3Security.NoAuthNoPriv, String userName = "Admin", SecureString password = null, SecureString priv = null, SNMPV3AuthenticationProvider authenticationProvider = SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider provider = SNMPV3PrivacyProvider.AES)
        {
            List<Variable> entry = Methods.Walk(new ObjectIdentifier(variable), "public", iP, version, WalkMode.WithinSubtree, security, userName, password, priv, 6000, authenticationProvider, provider);
            // An empty walk result is turned into null, so callers see a single "nothing returned"
            // value, and the readers log it as "entries are null".
            if (entry != null && entry.Count > 0)
            {
                return entry;
            }
            else
            {
                return null;
            }
        }
    }
}
