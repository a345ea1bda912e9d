/*
 * Selects a list of strings by a baseline name and returns the array built by the matching Get
 * method. The os argument is passed on only to the versioned, STIG, CIS, "msft dc" and "msft
 * baseline machine" entries, and the other entries ignore it. A name with no entry gives an empty
 * array rather than null, so callers can loop over the result without a null check.
 */
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning
{
    partial class ScriptClass
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "Edge" or "edge " with a trailing space falls
        /// through to the empty default. A null name also reaches the default, because no case
        /// matches null.
        /// </summary>
        public String[] GetFile(string os, string name)
        {
            switch (name)
            {
                case "edge":
                    return GetEdge();
                case "antivirus":
                    return GetAntivirus();
                case "firewall":
                    return GetFirewall();
                case "tls":
                    return GetTLS();
                case "tls_future":
                    return GetTLSFuture();
                // Unlike the versioned cases below, these four Office names put the release label
                // first and pass no os.
                case "2004 office msft machine":
                    return GetOfficeSettingsMachineFor2004();
                case "2004 office msft user":
                    return GetOfficeSettingsUserFor2004();
                case "21H2 office msft machine":
                    return GetOfficeSettingsMachineFor21H2();
                case "21H2 office msft user":
                    return GetOfficeSettingsUserFor21H2();
                case "1.1.0_machine":
                    return Get110Machine(os);
                case "1.1.0_user":
                    return Get110User(os);
                case "1.2.0_machine":
                    return Get120Machine(os);
                case "1.2.0_user":
                    return Get120User(os);
                case "_dc_stig_v2r1_machine":
                    return GetStigV2R1DcMachine(os);
                case "_dc_stig_v2r1_user":
                    return GetStigV2R1DcUser(os);
                case "_member_stig_v2r1_machine":
                    return GetStigMemberV2R1Machine(os);
                case "_member_stig_v2r1_user":
                    return GetStigMemberV2R1User(os);
                // "msft machine" calls the parameterless GetMsftMachine, while "msft baseline
                // machine" further down calls the overload that takes os, so the two names can
                // give different results.
                case "msft machine":
                    return GetMsftMachine();
                case "msft dc":
                    return GetMsftDC(os);
                case "cis machine":
                    return GetCisEnterpriceMachine(os);
                case "cis user":
                    return GetCisEnterpriceUser(os);
                case "basic machine":
                    return GetBasicForMachine();
                case "basic user":
                    return GetBasicForUser();
                case "bsi hd machine":
                    return GetHdMachine();
                case "bsi hd user":
                    return GetHdUser();
                case "bsi nd machine":
                    return GetNdMachine();
                case "bsi nd user":
                    return GetNdUser();
                case "bsi ne machine":
                    return GetNeMachine();
                case "bsi ne user":
                    return GetNeUser();
                case "dod user":
                    return GetDodUser();
                case "dod machine":
                    return GetDodMachine();
                case "msft baseline machine":
                    return GetMsftMachine(os);
                default:
                    return new String[0];
            }
        }
    }
}
