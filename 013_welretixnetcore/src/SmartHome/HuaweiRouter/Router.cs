/*
 * Wraps a router's XML web API through one Util instance that Connect creates and stores in _util.
 * The other request-making methods all go through that instance, so calling them before Connect
 * throws a NullReferenceException. Reads use GetApi or Get2 and map the returned XmlDocument
 * either by XPath lookups under //response or by pretty-printing with Beautify, dropping the first
 * line and loading the rest into a DataSet. Writes post hand-built request strings through PostApi
 * and return a KeyValuePair whose key is success and whose value is the error code that GetCode
 * reads. GetInfo composes the read side from GetTraffic (only while LoginState reports a login),
 * GetInfoRouter, GetDeviceSettings and GetConnectedDevice, and the only other state is the
 * isShowed flag that ShowPassword toggles.
 */
namespace welreTix.netcore.SmartHome.HuaweiRouter
{
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Xml;

    using welreTix.netcore;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// The router.
    /// </summary>
    internal class Router
    {
        /// <summary>
        /// The _util.
        /// </summary>
        private Util _util;

        /// <summary>
        /// The is showed.
        /// </summary>
        private bool isShowed;

        /// <summary>
        /// The get current stat.
        /// </summary>
        /// <returns>
        /// The <see cref="CurrentState"/>.
        /// </returns>
        public CurrentState GetCurrentStat()
        {
            // Every early exit below returns null: no reply, empty serialized text, or text
            // containing neither "error" nor "response".
            var networkStatus = this._util.GetApi("api/net/net-mode");
            if (networkStatus != null)
            {
                var networStatutsString = networkStatus.OuterXml?.ToString();
                if (!string.IsNullOrEmpty(networStatutsString))
                {
                    // The "error" test runs before the "response" test and searches the whole
                    // serialized reply, so any reply containing that substring, even inside a
                    // value, takes this branch. It returns a state carrying only Error when
                    // GetCode finds a numeric code, and null otherwise.
                    if (networStatutsString.Contains("error"))
                    {
                        var code = this.GetCode(networkStatus);
                        if (code != null)
                        {
                            return new CurrentState()
                            {
                                Error = code
                            };
                        }

                        return null;
                    }

                    if (networStatutsString.Contains("response"))
                    {
                        var state = new CurrentState();
                        try
                        {
                            // Each of the three fields is looked up in its own try block, so a
                            // failure in one lookup is logged without losing the others. A missing
                            // element yields null through ?. rather than an exception.
                            state.NetworkMode = networkStatus.SelectSingleNode("//response/NetworkMode")?.InnerText;
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("HuaweiRouter get current state //response/NetworkMode ex:" + ex.Message);
                        }

                        try
                        {
                            state.NetworkBand = networkStatus.SelectSingleNode("//response/NetworkBand")?.InnerText;
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("HuaweiRouter get current state //response/NetworkBand ex:" + ex.Message);

                        }

                        try
                        {
                            state.LTEBand = networkStatus.SelectSingleNode("//response/LTEBand")?.InnerText;
                        }
                        catch (System.Exception ex)
                        {

                            GlobalData.logger.LogError("HuaweiRouter get current state //response/LTEBand ex:" + ex.Message);
                        }

                        // The state is returned if at least one of the three fields has text. A
                        // response with all three missing or empty, such as a bare <response/>,
                        // gives null.
                        if (!string.IsNullOrEmpty(state.LTEBand) || !string.IsNullOrEmpty(state.NetworkBand) || !string.IsNullOrEmpty(state.NetworkMode))
                        {
                            return state;
                        }

                        return null;
                    }

                    return null;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// The get blocked mac.
        /// </summary>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        public List<string> GetBlockedMac()
        {
            // GetSesTOK is called before the Get2 request on every call, and its result is not
            // used here.
            this._util.GetSesTOK();

            // Returns null when there is no reply or its text lacks "response". Otherwise it
            // returns a list, which is empty when no address is found.
            var filterMessage = this._util.Get2("api/wlan/mac-filter");
            if (filterMessage != null)
            {
                var responseStr = filterMessage.OuterXml.ToString();
                if (!string.IsNullOrEmpty(responseStr) && responseStr.Contains("response"))
                {
                    // The pattern finds six two-digit hex groups joined by ':' or '-', for example
                    // "00:1A:2B:3C:4D:5E" or "00-1A-2B-3C-4D-5E", and separators may mix within
                    // one match. It scans the entire serialized reply in text order, so an address
                    // that appears in several elements is added once per occurrence.
                    var regex = new Regex(@"([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})");
                    var macAddresses = new List<string>();
                    foreach (Match match in regex.Matches(responseStr))
                    {
                        if (match.Success)
                        {
                            macAddresses.Add(match.Value);
                        }
                    }

                    return macAddresses;
                }
            }

            return null;
        }

        /// <summary>
        /// The switch net work.
        /// </summary>
        /// <param name="newMode">
        /// The new NetworkMode.
        /// </param>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> SwitschNetWork(NetworkMode newMode)
        {
            // The integer value of newMode goes into NetworkMode. NetworkBand and LTEBand are sent
            // with the same fixed hex values on every call, whatever mode is chosen.
            var content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?><request><NetworkMode>" + (int)newMode + "</NetworkMode>"
                          + "<NetworkBand>3FFFFFFF</NetworkBand><LTEBand>7FFFFFFFFFFFFFFF</LTEBand></request>";
            // The reply is judged only by its serialized text. A null result from PostApi is a
            // failure without a code.
            var status = this._util.PostApi("api/net/net-mode", content);
            if (status != null)
            {
                var responseStr = status.OuterXml.ToString();
                if (!string.IsNullOrEmpty(responseStr))
                {
                    // Success needs the serialized reply to equal this exact string, with nothing
                    // between the declaration and <response>. Any other non-empty reply is a
                    // failure, and it carries an error code only when its text contains "error".
                    if (responseStr == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                    {
                        return new KeyValuePair<bool, ErrorCode?>(true, null);
                    }

                    if (responseStr.Contains("error"))
                    {
                        return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                    }

                    return new KeyValuePair<bool, ErrorCode?>(false, null);
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The show password.
        /// </summary>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> ShowPassword()
        {
            // isShowed starts false, so the first call posts oledshowpassword 0 and, on an exact
            // OK reply, sets the flag to true. The next call then posts 1 and sets it back to
            // false. A failed post leaves the flag unchanged, so the same value is sent again on
            // the next call.
            if (this.isShowed)
            {
                var content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><oledshowpassword>1</oledshowpassword></request>";
                var status = this._util.PostApi("api/wlan/oled-showpassword", content);
                if (status != null)
                {
                    if (status.OuterXml == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                    {
                        this.isShowed = false;
                        return new KeyValuePair<bool, ErrorCode?>(true, null);
                    }

                    // Any reply other than the exact OK string is a failure. GetCode returns null
                    // when the reply has no //error/code element, so a non-OK reply without an
                    // error block gives (false, null).
                    return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            var content2 = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><oledshowpassword>0</oledshowpassword></request>";
            // Both branches post to the same endpoint and differ only in the 0 or 1 they send and
            // in the value isShowed takes on success.
            var status2 = this._util.PostApi("api/wlan/oled-showpassword", content2);
            if (status2 != null)
            {
                if (status2.OuterXml == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                {
                    this.isShowed = true;
                    return new KeyValuePair<bool, ErrorCode?>(true, null);
                }

                return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status2));
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The get code.
        /// </summary>
        /// <param name="networkStatus">
        /// The network status.
        /// </param>
        /// <returns>
        /// The <see cref="ErrorCode?"/>.
        /// </returns>
        private ErrorCode? GetCode(XmlDocument networkStatus)
        {
            string err;
            try
            {
                // When //error/code is absent, SelectSingleNode returns null and the InnerText
                // access throws a NullReferenceException that lands in this catch. The method then
                // logs and returns null, so callers get null for any reply without an error code,
                // OK replies included.
                err = networkStatus.SelectSingleNode("//error/code").InnerText?.ToString();
            }
            catch (System.Exception exc)
            {
                GlobalData.logger.LogError("HuaweiRouter get current state //error/code ex:" + exc.Message);
                return null;
            }

            if (!string.IsNullOrEmpty(err))
            {
                // Non-numeric or empty text gives null. The cast to ErrorCode does not check that
                // the number is a defined member, so a code such as 999 comes back as
                // (ErrorCode)999 rather than null.
                if (int.TryParse(err, out var iecode))
                {
                    ErrorCode? ecode;
                    try
                    {
                        ecode = (ErrorCode)iecode;
                    }
                    catch (System.Exception exc)
                    {
                        GlobalData.logger.LogError("HuaweiRouter get current state //error/code parse ex:" + exc.Message);
                        return null;
                    }

                    return ecode;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// The reset.
        /// </summary>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> Reset()
        {
            // Posts Control value 2 to api/device/control. ShutdownRouter and Reboot post 4 and 1
            // to the same endpoint, but unlike them this method does not check LoginState first.
            // Success needs the exact OK reply.
            var content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?><request><Control>2</Control></request>";
            var status = this._util.PostApi("api/device/control", content);
            if (status != null)
            {
                if (status.OuterXml == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                {
                    return new KeyValuePair<bool, ErrorCode?>(true, null);
                }

                return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
            }

            {
                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }
        }

        /// <summary>
        /// The enabling disabling auto update restart.
        /// </summary>
        /// <param name="allowDissallow">
        /// The allow dissallow.
        /// </param>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> EnablingDisablingAutoUpdateRestart(bool allowDissallow)
        {
            string content;
            // true posts auto_update 1 and false posts 0. ui_download is 0 in both cases.
            if (allowDissallow)
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><auto_update>1</auto_update><ui_download>0</ui_download></request>";
            }
            else
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><auto_update>0</auto_update><ui_download>0</ui_download></request>";
            }

            // A null reply or one with empty OuterXml is a failure without a code. Otherwise
            // success needs the exact OK string, and any other reply carries GetCode's result. The
            // setters below handle replies the same way.
            var status = this._util.PostApi("api/online-update/autoupdate-config", content);
            if (status != null)
            {
                if (!string.IsNullOrEmpty(status.OuterXml))
                {
                    if (status.OuterXml == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                    {
                        return new KeyValuePair<bool, ErrorCode?>(true, null);
                    }

                    return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The enabling disabling critical update restart.
        /// </summary>
        /// <param name="allowDissallow">
        /// The allow dissallow.
        /// </param>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> EnablingDisablingCriticalUpdateRestart(bool allowDissallow)
        {
            string content;
            // Only server_force_enable depends on allowDissallow. autoUpdateInterval 0 and
            // auto_update_enable 1 are sent in both cases, so passing false still posts
            // auto_update_enable 1.
            if (allowDissallow)
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>"
                          + "<request><autoUpdateInterval>0</autoUpdateInterval>"
                          + "<auto_update_enable>1</auto_update_enable>"
                          + "<server_force_enable>1</server_force_enable></request>";
            }
            else
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>"
                          + "<request><autoUpdateInterval>0</autoUpdateInterval>"
                          + "<auto_update_enable>1</auto_update_enable>"
                          + "<server_force_enable>0</server_force_enable></request>";
            }

            var status = this._util.PostApi("api/online-update/configuration", content);
            if (status != null)
            {
                if (!string.IsNullOrEmpty(status.OuterXml))
                {
                    if (status.OuterXml == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                    {
                        return new KeyValuePair<bool, ErrorCode?>(true, null);
                    }

                    return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The enabling disabling update without login.
        /// </summary>
        /// <param name="allowDissallow">
        /// The allow dissallow.
        /// </param>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> EnablingDisablingUpdateWithoutLogin(bool allowDissallow)
        {
            string content;
            // whitelist_enable is 1 for true and 0 for false. GetDeviceSettings reports
            // WhitelistEnable as true when the router returns 0, so that property and this
            // argument have opposite senses.
            if (allowDissallow)
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><whitelist_enable>1</whitelist_enable></request>";
            }
            else
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><whitelist_enable>0</whitelist_enable></request>";
            }

            var status = this._util.PostApi("api/webserver/white_list_switch", content);
            if (status != null)
            {
                if (!string.IsNullOrEmpty(status.OuterXml))
                {
                    if (status.OuterXml == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                    {
                        return new KeyValuePair<bool, ErrorCode?>(true, null);
                    }

                    return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The enabling disabling upnp.
        /// </summary>
        /// <param name="allowDissallow">
        /// The allow dissallow.
        /// </param>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> EnablingDisablingUpnp(bool allowDissallow)
        {
            string content;
            // UpnpStatus is 1 for true and 0 for false. GetDeviceSettings maps a returned 0 to
            // UpnpStatus true.
            if (allowDissallow)
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><UpnpStatus>1</UpnpStatus></request>";
            }
            else
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><UpnpStatus>0</UpnpStatus></request>";
            }

            var status = this._util.PostApi("api/security/upnp", content);
            if (status != null)
            {
                if (!string.IsNullOrEmpty(status.OuterXml))
                {
                    if (status.OuterXml == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                    {
                        return new KeyValuePair<bool, ErrorCode?>(true, null);
                    }

                    return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The enabling disabling mobile connection.
        /// </summary>
        /// <param name="allowDissallow">
        /// The allow dissallow.
        /// </param>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> EnablingDisablingMobileConnection(bool allowDissallow)
        {
            string content;
            // dataswitch is 1 for true and 0 for false. GetDeviceSettings maps a returned 0 to
            // DataSwitch true.
            if (allowDissallow)
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><dataswitch>1</dataswitch></request>";
            }
            else
            {
                content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><dataswitch>0</dataswitch></request>";
            }

            var status = this._util.PostApi("api/dialup/mobile-dataswitch", content);
            if (status != null)
            {
                if (!string.IsNullOrEmpty(status.OuterXml))
                {
                    if (status.OuterXml == "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response>OK</response>")
                    {
                        return new KeyValuePair<bool, ErrorCode?>(true, null);
                    }

                    return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The block decives.
        /// </summary>
        /// <param name="devices">
        /// The decives.
        /// </param>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> BlockDevices(List<string> devices)
        {
            // Builds one indexed pair per device: WifiMacFilterMac{i} holding the address,
            // followed by an empty wifihostname{i}. For ["AA", "BB"] the body becomes
            // <WifiMacFilterMac0>AA</WifiMacFilterMac0><wifihostname0></wifihostname0><WifiMacFilterMac1>BB</WifiMacFilterMac1><wifihostname1></wifihostname1>.
            // An empty list sends only the two fixed status elements, and a null list throws at
            // devices.Count.
            var body = string.Empty;
            // This request body has no XML declaration. macfilterimmediatework 1 and
            // WifiMacFilterStatus 2 are sent on every call.
            var mac = "<request><macfilterimmediatework>1</macfilterimmediatework><WifiMacFilterStatus>2</WifiMacFilterStatus>";
            XmlDocument status = null;

            for (int i = 0; i < devices.Count; i++)
            {
                body += "<WifiMacFilterMac" + i + ">" + devices[i] + "</WifiMacFilterMac" + i + "><wifihostname" + i + ">" + "</wifihostname" + i
                        + ">";
            }

            mac = mac + body + "</request>";

            status = this._util.PostApi("api/wlan/mac-filter", mac);
            if (status != null)
            {
                var newMode = status.OuterXml;
                if (!string.IsNullOrEmpty(newMode))
                {
                    // The success test is looser than in the other setters: the lowercased reply
                    // only has to contain "ok" somewhere. For example, an OK response with extra
                    // whitespace around it still passes here, though it would fail the exact match
                    // used elsewhere.
                    if (newMode.ToLower().Contains("ok"))
                    {
                        return new KeyValuePair<bool, ErrorCode?>(true, null);
                    }

                    return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The get connected devices.
        /// </summary>
        public void GetConnectedDevices()
        {
        }

        /// <summary>
        /// The log out.
        /// </summary>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> LogOut()
        {
            // A null reply counts as a successful logout, as does any reply without "error". Only
            // an explicit error reply reports failure.
            var content = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + "<request><Logout>1</Logout></request>";
            var status = this._util.PostApi("api/user/logout", content);
            if (status != null && status.OuterXml.ToString().Contains("error"))
            {
                return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
            }

            return new KeyValuePair<bool, ErrorCode?>(true, null);
        }

        /// <summary>
        /// Shutdowns the router.
        /// </summary>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> ShutdownRouter()
        {
            // Shutdown is attempted only when LoginState sees <State>0</State>; otherwise (false,
            // null) is returned without posting. After posting, a missing reply also counts as
            // success, and only a reply containing "error" is a failure.
            if (this.LoginState())
            {
                var content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><Control>4</Control></request>";
                var status = this._util.PostApi("api/device/control", content);
                if (status != null && status.OuterXml.ToString().Contains("error"))
                {
                    return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                }

                return new KeyValuePair<bool, ErrorCode?>(true, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The reboot.
        /// </summary>
        /// <returns>
        /// The <see cref="KeyValuePair"/>.
        /// </returns>
        public KeyValuePair<bool, ErrorCode?> Reboot()
        {
            // Uses the same login gate as ShutdownRouter, but here a null or empty reply is a
            // failure. Any non-empty reply without "error" is a success.
            if (this.LoginState())
            {
                var content = "<?xml version:\"1.0\" encoding=\"UTF-8\"?>" + "<request><Control>1</Control></request>";
                var status = this._util.PostApi("api/device/control", content);
                if (status != null && !string.IsNullOrEmpty(status.OuterXml))
                {
                    if (status.OuterXml.ToString().Contains("error"))
                    {
                        return new KeyValuePair<bool, ErrorCode?>(false, this.GetCode(status));
                    }

                    return new KeyValuePair<bool, ErrorCode?>(true, null);
                }

                return new KeyValuePair<bool, ErrorCode?>(false, null);
            }

            return new KeyValuePair<bool, ErrorCode?>(false, null);
        }

        /// <summary>
        /// The login state.
        /// </summary>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public bool LoginState()
        {
            // Logged in means the serialized state-login reply contains the exact substring
            // <State>0</State>. No reply, an error reply, or any other State value yields false.
            // GetInfo, ShutdownRouter and Reboot rely on this check.
            var xmlDocumentToken = this._util.GetApi("api/user/state-login");
            if (xmlDocumentToken != null && xmlDocumentToken.OuterXml.ToString().Contains("<State>0</State>"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The connect.
        /// </summary>
        /// <param name="ip">
        /// The ip.
        /// </param>
        /// <param name="uName">
        /// The u name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public bool? Connect(string ip, string uName, string password)
        {
            // Each call builds a new Util for ip and replaces the one held in _util, so every
            // later call in this class uses this connection.
            this._util = new Util(ip);
            var connectionState = this._util.GetTokens();
            // When GetTokens gives anything other than true, that value (false or null) is
            // returned as is and no login is posted.
            if (connectionState == true)
            {
                // CreateAuth receives the credentials before the login post. The same username and
                // password are also placed, as given, into the request body together with
                // password_type 4.
                this._util.CreateAuth(uName, password);
                var content = string.Format(
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><request><Username>{0}</Username><Password>{1}</Password>"
                    + "<password_type>4</password_type></request>",
                    uName,
                    password);
                // No reply gives null. A reply containing "error" logs its code and gives false.
                // Any other reply gives true.
                var login = this._util.PostApi("api/user/login", content);
                if (login != null)
                {
                    if (login.OuterXml.ToString().Contains("error"))
                    {
                        // Concatenating a null ErrorCode? adds nothing, so a reply without a
                        // parseable code logs only the prefix.
                        GlobalData.logger.LogError("Connect hauwei " + this.GetCode(login));
                        return false;
                    }

                    return true;
                }

                return null;
            }

            return connectionState;
        }

        /// <summary>
        /// The get wlan settings.
        /// </summary>
        /// <returns>
        /// The <see cref="Setting"/>.
        /// </returns>
        public Setting GetWlanSettings()
        {
            // Two requests fill one Setting: basic-settings supplies the SSID and its visibility,
            // and security-settings supplies the auth mode and key. A parse failure on the first
            // returns null at once, while a parse failure on the second is only logged.
            var settings = new Setting();
            var wLanSettings = this._util.GetApi("api/wlan/basic-settings");
            if (wLanSettings != null)
            {
                // Beautify re-serializes the reply with CRLF breaks, and the first line, which
                // holds the XML declaration when the reply has one, is removed. Splitting on
                // Environment.NewLine and appending it again rebuilds the exact "line plus CRLF"
                // text on both Windows and Unix newline conventions. The same steps recur in
                // GetDeviceSettings and GetConnectedDevice.
                var xml = this.Beautify(wLanSettings);
                var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                xml = xml.Replace(deleteFirstLine, string.Empty);
                // For a flat reply, ReadXml infers a "response" table with one column per simple
                // child element. Each column read below must exist, because DataRow's string
                // indexer throws for an unknown column name.
                var ds = new DataSet();

                try
                {
                    ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                }
                catch (System.Exception ex)
                {
                    GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                    return null;
                }

                if (ds.Tables.Contains("response"))
                {
                    // Rows are copied in order, so if there are several rows the last one wins.
                    // SSidVisible is true only when WifiHide is exactly "1".
                    foreach (DataRow row in ds.Tables["response"].Rows)
                    {
                        settings.WifiSsid = row["WifiSsid"].ToString();
                        settings.SSidVisible = row["WifiHide"].ToString() == "1";
                    }
                }
            }

            // The method returns settings whenever this second reply exists, even if the first
            // request gave nothing. With no second reply it returns null and discards what the
            // first step read.
            wLanSettings = this._util.GetApi("api/wlan/security-settings");
            if (wLanSettings != null)
            {
                this.Beautify(wLanSettings);
                var xml = this.Beautify(wLanSettings);
                var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                xml = xml.Replace(deleteFirstLine, string.Empty);
                var ds = new DataSet();

                try
                {
                    // A parse failure here leaves ds without tables, so the "response" check below
                    // skips and the settings come back with only the basic fields.
                    ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                }
                catch (System.Exception ex)
                {
                    GlobalData.logger.LogError("Connect hauwei read base wlan security settings ex:" + ex.Message);
                }

                if (ds.Tables.Contains("response"))
                {
                    foreach (DataRow row in ds.Tables["response"].Rows)
                    {
                        // Only the three listed auth modes are copied; any other value leaves
                        // WifiAuthmode at whatever Setting holds by default. WifiWpapsk is copied
                        // for every row.
                        if (row["WifiAuthmode"].ToString() == "OPEN")
                        {
                            settings.WifiAuthmode = "OPEN";
                        }
                        else if (row["WifiAuthmode"].ToString() == "WPA2-PSK")
                        {
                            settings.WifiAuthmode = "WPA2-PSK";
                        }
                        else if (row["WifiAuthmode"].ToString() == "WPA/WPA2-PSK")
                        {
                            settings.WifiAuthmode = "WPA/WPA2-PSK";
                        }

                        settings.WifiWpapsk = row["WifiWpapsk"].ToString();
                    }
                }

                return settings;
            }

            return null;
        }

        /// <summary>
        /// The get info.
        /// </summary>
        /// <returns>
        /// The <see cref="HuaweiCompleteInfo"/>.
        /// </returns>
        public HuaweiCompleteInfo GetInfo()
        {
            // The net-mode-list reply gates everything. No reply returns null, and a reply
            // containing "error" logs its code and then also returns null, so the other sections
            // are fetched only after a non-error reply.
            var status = this._util.GetApi("api/net/net-mode-list");
            var huaweiData = new HuaweiCompleteInfo();
            if (status != null)
            {
                if (status.OuterXml.ToString().Contains("error"))
                {
                    GlobalData.logger.LogError("GetInfo hauwei " + this.GetCode(status));
                }
                else
                {
                    XmlNode bands = null;

                    try
                    {
                        // Only the first LTEBand element is taken. Its child nodes are walked, and
                        // each grandchild whose Value contains "LTE BC" is split on '/' with that
                        // prefix removed. For example, "LTE BC1/LTE BC3/LTE BC7" yields "1", "3"
                        // and "7".
                        bands = status.SelectSingleNode("//response/LTEBandList/LTEBand");
                    }
                    catch (System.Exception ex)
                    {
                        GlobalData.logger.LogError("//response/LTEBandList/LTEBand ex:" + ex.Message);
                    }

                    if (bands != null)
                    {
                        var finalString = new List<string>();
                        foreach (var item in bands)
                        {
                            var childAsXmlElement = (XmlNode)item;
                            foreach (XmlNode node in childAsXmlElement)
                            {
                                if (node.Value.Contains("LTE BC"))
                                {
                                    foreach (var strBand in node.Value.Split('/'))
                                    {
                                        finalString.Add(strBand.Replace("LTE BC", string.Empty));
                                    }
                                }
                            }
                        }

                        // Bands keeps its default when no band name was found.
                        if (finalString != null && finalString.Count > 0)
                        {
                            huaweiData.Bands = finalString;
                        }
                    }

                    // Traffic is fetched only while logged in. The other three sections are
                    // fetched either way and may each be null, so GetInfo returns an object even
                    // when some sections are missing.
                    huaweiData.Traffic = this.LoginState() ? this.GetTraffic() : null;
                    huaweiData.RouterInfo = this.GetInfoRouter();
                    huaweiData.DeivceSettings = this.GetDeviceSettings();
                    huaweiData.Hosts = this.GetConnectedDevice();
                    return huaweiData;
                }
            }

            return null;
        }

        /// <summary>
        /// The get traffic.
        /// </summary>
        /// <returns>
        /// The <see cref="HuaweiTraffic"/>.
        /// </returns>
        public HuaweiTraffic GetTraffic()
        {
            // All four GETs are issued up front, in this order, before any field is read. Each
            // field below is set only when its node exists, so a missing reply or element leaves
            // that property at its default.
            var cur = this._util.GetApi("api/net/current-plmn");
            var traffic = this._util.GetApi("api/monitoring/traffic-statistics");
            XmlDocument signal = this._util.GetApi("api/device/signal");
            XmlDocument information = this._util.GetApi("api/device/information");

            var huaweiTraffic = new HuaweiTraffic();

            // FullName comes from current-plmn; GetInfoRouter requests the same page again for
            // Numeric.
            if (cur != null && cur.SelectSingleNode("//response/FullName") != null)
            {
                huaweiTraffic.FullName = cur.SelectSingleNode("//response/FullName").InnerText;
            }


            if (information != null && information.SelectSingleNode("//response/workmode") != null)
            {
                var workingMode = information.SelectSingleNode("//response/workmode").InnerText;
            }

            if (traffic != null)
            {
                if (traffic.SelectSingleNode("//response/CurrentDownloadRate") != null)
                {
                    // DownloadRate, UploadRate, TotalUpload and TotalDownload each hold the parsed
                    // value divided by 8 with integer division, so 12345 becomes 1543. Text that
                    // does not parse as a long leaves the property unset.
                    if (long.TryParse(traffic.SelectSingleNode("//response/CurrentDownloadRate").InnerText, out var tempLongInt))
                    {
                        huaweiTraffic.DownloadRate = tempLongInt / 8;
                    }
                }

                if (traffic.SelectSingleNode("//response/CurrentUploadRate") != null)
                {
                    if (long.TryParse(traffic.SelectSingleNode("//response/CurrentUploadRate").InnerText, out var tempLongInt))
                    {
                        huaweiTraffic.UploadRate = tempLongInt / 8;
                    }
                }

                if (traffic.SelectSingleNode("//response/CurrentConnectTime") != null)
                {
                    // CurrentConnectTime is read as seconds and turned into a start time, so 3600
                    // gives DateTime.Now minus one hour. Values beyond int range fail TryParse and
                    // leave the property unset.
                    if (int.TryParse(traffic.SelectSingleNode("//response/CurrentConnectTime").InnerText, out var tempLongInt))
                    {
                        var ts = new System.TimeSpan(0, 0, tempLongInt);
                        huaweiTraffic.CurrentConnectionTime = System.DateTime.Now - ts;
                    }
                }

                if (traffic.SelectSingleNode("//response/TotalUpload") != null)
                {
                    if (long.TryParse(traffic.SelectSingleNode("//response/TotalUpload").InnerText, out var tempLongInt))
                    {
                        huaweiTraffic.TotalUpload = tempLongInt / 8;
                    }
                }

                if (traffic.SelectSingleNode("//response/TotalDownload") != null)
                {
                    if (long.TryParse(traffic.SelectSingleNode("//response/TotalDownload").InnerText, out var tempLongInt))
                    {
                        huaweiTraffic.TotalDownload = tempLongInt / 8;
                    }
                }
            }

            if (signal != null)
            {
                // Signal values are copied as raw text, without parsing or unit conversion.
                if (signal.SelectSingleNode("//response/rsrq") != null)
                {
                    huaweiTraffic.RSRQ = signal.SelectSingleNode("//response/rsrq").InnerText;
                }

                if (signal.SelectSingleNode("//response/rsrp") != null)
                {
                    huaweiTraffic.RSRP = signal.SelectSingleNode("//response/rsrp").InnerText;
                }

                if (signal.SelectSingleNode("//response/rssi") != null)
                {
                    huaweiTraffic.RSSI = signal.SelectSingleNode("//response/rssi").InnerText;
                }

                if (signal.SelectSingleNode("//response/sinr") != null)
                {
                    huaweiTraffic.Sinr = signal.SelectSingleNode("//response/sinr").InnerText;
                }

                if (signal.SelectSingleNode("//response/nei_cellid") != null)
                {
                    // A space is inserted before every "No" in the neighbour cell text, leading
                    // one included, so "No1No2" becomes " No1 No2".
                    var text = signal.SelectSingleNode("//response/nei_cellid").InnerText;
                    if (text != null)
                    {
                        huaweiTraffic.NeiCellId = text.Replace("No", " No");
                    }
                }

                if (signal.SelectSingleNode("//response/txpower") != null)
                {
                    huaweiTraffic.Txpower = signal.SelectSingleNode("//response/txpower").InnerText;
                }

                if (signal.SelectSingleNode("//response/cell_id") != null)
                {
                    huaweiTraffic.Cell_Id = signal.SelectSingleNode("//response/cell_id").InnerText;
                }

                if (signal.SelectSingleNode("//response/ulbandwidth") != null)
                {
                    huaweiTraffic.UlBandWidth = signal.SelectSingleNode("//response/ulbandwidth").InnerText;
                }

                if (signal.SelectSingleNode("//response/dlbandwidth") != null)
                {
                    huaweiTraffic.Dlbandwidth = signal.SelectSingleNode("//response/dlbandwidth").InnerText;
                }

                if (signal.SelectSingleNode("//response/earfcn") != null)
                {
                    huaweiTraffic.Earfcn = signal.SelectSingleNode("//response/earfcn").InnerText;
                }
            }

            return huaweiTraffic;
        }

        /// <summary>
        /// The get device settings.
        /// </summary>
        /// <returns>
        /// The <see cref="HuaweiDeviceSettings"/>.
        /// </returns>
        public HuaweiDeviceSettings GetDeviceSettings()
        {
            // Nothing is read unless GetTokensNew succeeds; otherwise the method returns null.
            // After a success, seven settings pages are requested up front, the first two through
            // Get2 and the rest through GetApi.
            var newToken = this._util.GetTokensNew();
            if (newToken)
            {
                var deviceSettings = new HuaweiDeviceSettings();
                var deviceSettings2 = this._util.Get2("api/webserver/white_list_switch");
                var deviceSettings3 = this._util.Get2("api/online-update/configuration");
                var deviceSettings4 = this._util.GetApi("api/online-update/autoupdate-config");
                var deviceSettings5 = this._util.GetApi("api/dialup/mobile-dataswitch");
                var deviceSettings6 = this._util.GetApi("api/security/dmz");
                var deviceSettings7 = this._util.GetApi("api/security/sip");
                var deviceSettings8 = this._util.GetApi("api/security/upnp");

                // Each block follows one pattern. A reply containing "response" is pretty-printed,
                // stripped of its first line and loaded into a DataSet, while a reply containing
                // "error" only has its code logged. A parse exception in any block returns null
                // for the whole method, discarding the blocks already read.
                if (deviceSettings2 != null && deviceSettings2.OuterXml.ToString() != string.Empty)
                {
                    if (deviceSettings2.OuterXml.ToString().Contains("response"))
                    {
                        var xml = this.Beautify(deviceSettings2);
                        var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                        xml = xml.Replace(deleteFirstLine, string.Empty);
                        var ds = new DataSet();

                        try
                        {
                            ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                            return null;
                        }

                        foreach (DataRow row in ds.Tables["response"].Rows)
                        {
                            // Each boolean property is true when the router reports "0" for its
                            // field, so whitelist_enable 0 gives WhitelistEnable true. This is the
                            // reverse of the 1 that the matching EnablingDisabling setter posts
                            // for true.
                            deviceSettings.WhitelistEnable = row["whitelist_enable"].ToString() == "0";
                        }
                    }
                    else if (deviceSettings2.OuterXml.ToString().Contains("error"))
                    {
                        var err = this.GetCode(deviceSettings2);
                        // GetCode may return null, in which case an empty code string is logged.
                        GlobalData.logger.LogError("Connect hauwei read base  settings whiteList ex:" + (err.HasValue ? err.Value.ToString() : string.Empty));
                    }
                }

                // This block runs for any non-null reply, including one with empty text, which
                // matches neither branch and changes nothing.
                if (deviceSettings3 != null)
                {
                    if (deviceSettings3.OuterXml.ToString().Contains("response"))
                    {
                        var xml = this.Beautify(deviceSettings3);
                        var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                        xml = xml.Replace(deleteFirstLine, string.Empty);
                        var ds = new DataSet();

                        try
                        {
                            ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                            return null;
                        }

                        foreach (DataRow row in ds.Tables["response"].Rows)
                        {
                            // ServerForceEnable is true when server_force_enable is "0", while
                            // EnablingDisablingCriticalUpdateRestart(true) posts 1.
                            deviceSettings.ServerForceEnable = row["server_force_enable"].ToString() == "0";
                        }
                    }
                    else if (deviceSettings3.OuterXml.ToString().Contains("error"))
                    {
                        var err = this.GetCode(deviceSettings3);
                        GlobalData.logger.LogError("Connect hauwei read base  settings whiteList ex:" + (err.HasValue ? err.Value.ToString() : string.Empty));
                    }
                }

                if (deviceSettings4 != null && deviceSettings4.OuterXml.ToString() != string.Empty)
                {
                    if (deviceSettings4.OuterXml.ToString().Contains("response"))
                    {
                        var xml = this.Beautify(deviceSettings4);
                        var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                        xml = xml.Replace(deleteFirstLine, string.Empty);
                        var ds = new DataSet();

                        try
                        {
                            ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                            return null;
                        }

                        foreach (DataRow row in ds.Tables["response"].Rows)
                        {
                            // AutoUpdate is true when auto_update is "0", while
                            // EnablingDisablingAutoUpdateRestart(true) posts 1.
                            deviceSettings.AutoUpdate = row["auto_update"].ToString() == "0";
                        }
                    }
                    else if (deviceSettings4.OuterXml.ToString().Contains("error"))
                    {
                        var err = this.GetCode(deviceSettings4);
                        GlobalData.logger.LogError("Connect hauwei read base  settings whiteList ex:" + (err.HasValue ? err.Value.ToString() : string.Empty));
                    }
                }

                if (deviceSettings5 != null && deviceSettings5.OuterXml.ToString() != string.Empty)
                {
                    if (deviceSettings5.OuterXml.ToString().Contains("response"))
                    {
                        var xml = this.Beautify(deviceSettings5);
                        var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                        xml = xml.Replace(deleteFirstLine, string.Empty);
                        var ds = new DataSet();

                        try
                        {
                            ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                            return null;
                        }

                        foreach (DataRow row in ds.Tables["response"].Rows)
                        {
                            // DataSwitch is true when dataswitch is "0", while
                            // EnablingDisablingMobileConnection(true) posts 1.
                            deviceSettings.DataSwitch = row["dataswitch"].ToString() == "0";
                        }
                    }
                    else if (deviceSettings5.OuterXml.ToString().Contains("error"))
                    {
                        var err = this.GetCode(deviceSettings5);
                        GlobalData.logger.LogError("Connect hauwei read base  settings whiteList ex:" + (err.HasValue ? err.Value.ToString() : string.Empty));
                    }
                }

                if (deviceSettings6 != null && deviceSettings6.OuterXml.ToString() != string.Empty)
                {
                    if (deviceSettings6.OuterXml.ToString().Contains("response"))
                    {
                        var xml = this.Beautify(deviceSettings6);
                        var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                        xml = xml.Replace(deleteFirstLine, string.Empty);
                        var ds = new DataSet();

                        try
                        {
                            ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                            return null;
                        }

                        foreach (DataRow row in ds.Tables["response"].Rows)
                        {
                            // DmzStatus is true when the router reports "0". For DmzIPAddress, the
                            // literal text "null" becomes a real null and any other text is kept.
                            deviceSettings.DmzStatus = row["DmzStatus"].ToString() == "0";
                            deviceSettings.DmzIPAddress = row["DmzIPAddress"].ToString() != "null" ? row["DmzIPAddress"].ToString() : null;
                        }
                    }
                    else if (deviceSettings6.OuterXml.ToString().Contains("error"))
                    {
                        var err = this.GetCode(deviceSettings6);
                        GlobalData.logger.LogError("Connect hauwei read base  settings whiteList ex:" + (err.HasValue ? err.Value.ToString() : string.Empty));
                    }
                }

                if (deviceSettings7 != null && deviceSettings7.OuterXml.ToString() != string.Empty)
                {
                    if (deviceSettings7.OuterXml.ToString().Contains("response"))
                    {
                        var xml = this.Beautify(deviceSettings7);
                        var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                        xml = xml.Replace(deleteFirstLine, string.Empty);
                        var ds = new DataSet();

                        try
                        {
                            ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                            return null;
                        }

                        foreach (DataRow row in ds.Tables["response"].Rows)
                        {
                            deviceSettings.SipStatus = row["SipStatus"].ToString() == "0";
                            // SipPort is set only when the text parses as an int; otherwise it
                            // keeps its previous value.
                            if (int.TryParse(row["SipPort"].ToString(), out int port))
                            {
                                deviceSettings.SipPort = port;
                            }
                        }
                    }
                    else if (deviceSettings7.OuterXml.ToString().Contains("error"))
                    {
                        var err = this.GetCode(deviceSettings7);
                        GlobalData.logger.LogError("Connect hauwei read base  settings whiteList ex:" + (err.HasValue ? err.Value.ToString() : string.Empty));
                    }
                }

                if (deviceSettings8 != null && deviceSettings8.OuterXml.ToString() != string.Empty)
                {
                    if (deviceSettings8.OuterXml.ToString().Contains("response"))
                    {
                        var xml = this.Beautify(deviceSettings8);
                        var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                        xml = xml.Replace(deleteFirstLine, string.Empty);
                        var ds = new DataSet();

                        try
                        {
                            ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                        }
                        catch (System.Exception ex)
                        {
                            GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                            return null;
                        }

                        foreach (DataRow row in ds.Tables["response"].Rows)
                        {
                            // UpnpStatus is true when the router reports "0", while
                            // EnablingDisablingUpnp(true) posts 1.
                            deviceSettings.UpnpStatus = row["UpnpStatus"].ToString() == "0";
                        }
                    }
                    else if (deviceSettings8.OuterXml.ToString().Contains("error"))
                    {
                        var err = this.GetCode(deviceSettings8);
                        GlobalData.logger.LogError("Connect hauwei read base  settings whiteList ex:" + (err.HasValue ? err.Value.ToString() : string.Empty));
                    }
                }

                // The object is returned even when every reply was missing or an error, in which
                // case all properties keep their defaults.
                return deviceSettings;
            }

            return null;
        }

        /// <summary>
        /// The get connected device.
        /// </summary>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        public List<HuaweiHosts> GetConnectedDevice()
        {
            // Returns null when the reply is missing, empty or lacks "response", or when parsing
            // fails.
            var status = this._util.GetApi("api/wlan/host-list");
            if (status != null && status.OuterXml.ToString() != string.Empty && status.OuterXml.ToString().Contains("response"))
            {
                var xml = this.Beautify(status);
                var deleteFirstLine = xml.Split(System.Environment.NewLine)[0] + System.Environment.NewLine;
                xml = xml.Replace(deleteFirstLine, string.Empty);
                var ds = new DataSet();

                try
                {
                    ds.ReadXml(XmlReader.Create(new StringReader(xml)));
                }
                catch (System.Exception ex)
                {
                    GlobalData.logger.LogError("Connect hauwei read base wlan settings ex:" + ex.Message);
                    return null;
                }

                var data = new List<HuaweiHosts>();
                // The rows come from the "Host" table. A reply with no hosts has no such table,
                // so an empty list is returned for it.
                if (!ds.Tables.Contains("Host"))
                {
                    return data;
                }

                foreach (DataRow row in ds.Tables["Host"].Rows)
                {
                    var host = new HuaweiHosts();
                    // Each Host row becomes one HuaweiHosts with five text fields copied as they
                    // are. A DBNull cell becomes an empty string through ToString.
                    host.Name = row["HostName"].ToString();
                    host.MacAddress = row["MacAddress"].ToString();
                    host.IpAddress = row["IpAddress"].ToString();
                    host.AssociatedTime = row["AssociatedTime"].ToString();
                    host.AssociatedSsid = row["AssociatedSsid"].ToString();
                    data.Add(host);
                }

                return data;
            }

            return null;
        }

        /// <summary>
        /// The get info router.
        /// </summary>
        /// <returns>
        /// The <see cref="HuaweiRouterInfo"/>.
        /// </returns>
        public HuaweiRouterInfo GetInfoRouter()
        {
            // Three GETs are made up front, and each field is copied only when its node exists in
            // the matching reply.
            var simlockInfo = this._util.GetApi("api/pin/simlock");
            var deviceInfo = this._util.GetApi("api/device/information");
            var cur = this._util.GetApi("api/net/current-plmn");

            var hauweiRouterInfo = new HuaweiRouterInfo();
            if (deviceInfo != null)
            {
                if (deviceInfo.SelectSingleNode("//response/DeviceName") != null)
                {
                    hauweiRouterInfo.DeviceName = deviceInfo.SelectSingleNode("//response/DeviceName").InnerText;
                }

                if (deviceInfo.SelectSingleNode("//response/SerialNumber") != null)
                {
                    hauweiRouterInfo.SerialNumber = deviceInfo.SelectSingleNode("//response/SerialNumber").InnerText;
                }

                if (deviceInfo.SelectSingleNode("//response/Imei") != null)
                {
                    hauweiRouterInfo.Imei = deviceInfo.SelectSingleNode("//response/Imei").InnerText;
                }

                if (deviceInfo.SelectSingleNode("//response/Iccid") != null)
                {
                    hauweiRouterInfo.Iccid = deviceInfo.SelectSingleNode("//response/Iccid").InnerText;
                }

                if (deviceInfo.SelectSingleNode("//response/Msisdn") != null)
                {
                    hauweiRouterInfo.Msisdn = deviceInfo.SelectSingleNode("//response/Msisdn").InnerText;
                }

                if (deviceInfo.SelectSingleNode("//response/HardwareVersion") != null)
                {
                    hauweiRouterInfo.HardwareVersion = deviceInfo.SelectSingleNode("//response/HardwareVersion").InnerText;
                }

                if (deviceInfo.SelectSingleNode("//response/SoftwareVersion") != null)
                {
                    hauweiRouterInfo.SoftwareVersion = deviceInfo.SelectSingleNode("//response/SoftwareVersion").InnerText;
                }

                if (deviceInfo.SelectSingleNode("//response/WebUIVersion") != null)
                {
                    hauweiRouterInfo.WebUIVersion = deviceInfo.SelectSingleNode("//response/WebUIVersion").InnerText;
                }

                if (deviceInfo.SelectSingleNode("//response/MacAddress1") != null)
                {
                    hauweiRouterInfo.MacAddress1 = deviceInfo.SelectSingleNode("//response/MacAddress1").InnerText;
                }
            }

            // Numeric comes from current-plmn and SimLockEnable from simlock. Either reply may be
            // missing without affecting the rest.
            if (cur != null && cur.SelectSingleNode("//response/Numeric") != null)
            {
                hauweiRouterInfo.Numeric = cur.SelectSingleNode("//response/Numeric").InnerText;
            }

            if (simlockInfo != null && simlockInfo.SelectSingleNode("//response/SimLockEnable") != null)
            {
                hauweiRouterInfo.SimLockEnable = simlockInfo.SelectSingleNode("//response/SimLockEnable").InnerText;
            }

            // The result is returned only when both DeviceName and MacAddress1 were found. An
            // element that exists but is empty gives "" and still passes, while a missing one
            // leaves null and makes the method return null.
            if (hauweiRouterInfo.DeviceName != null && hauweiRouterInfo.MacAddress1 != null)
            {
                return hauweiRouterInfo;
            }

            return null;
        }

        /// <summary>
        /// The beautify.
        /// </summary>
        /// <param name="doc">
        /// The doc.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        private string Beautify(XmlDocument doc)
        {
            // Re-serializes doc with two-space indentation and CRLF line breaks.
            // NewLineHandling.Replace also turns line breaks inside text content into CRLF, so the
            // callers' first-line split always sees CRLF.
            var sb = new System.Text.StringBuilder();
            var settings = new XmlWriterSettings
                               {
                                   Indent = true, IndentChars = "  ", NewLineChars = "\r\n", NewLineHandling = NewLineHandling.Replace
                               };
            using (var writer = XmlWriter.Create(sb, settings))
            {
                // The writer must be disposed before sb is read, so that its buffered output is
                // flushed into the builder.
                doc.Save(writer);
            }

            return sb.ToString();
        }
    }
}
