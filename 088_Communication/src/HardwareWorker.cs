/*
 * Finds instrument hardware on the local machine in two stages: SearchForCards lists interface
 * cards through WMI queries, and SearchForDevices asks each VISA resource on a card for its
 * identity. SearchForCards fills the shared pnList and then calls FilterListOfDevices, which
 * prunes and sorts that same list. Manufacturer decides which ICommunication GetCardInstance
 * creates, and that instance is stored in card and used by the device search. Each found resource
 * is queried in turn with one or more identification commands, and ParseIDNString turns the reply
 * into a DeviceInfo. Multi-slot controllers are expanded into one entry per answering slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Daltalix.Common;
using Elvadex.Hardware.Visa;

namespace Daltalix.Hardware.Communication
{
    /// <summary>
    /// Static, so all state (card, pnList, manufacturer, visa32) is shared by every caller in the
    /// process.
    /// </summary>
    public static class HardwareWorker
    {
        /// <summary>
        /// These four strings are both the values InterfaceSupported accepts and, for GPIB and
        /// TCPIP, the prefixes of the VISA resource expressions built in SearchForDevices.
        /// </summary>
        public const string COM_INTERFACE = "Serial";
        public const string ETHERNET_INTERFACE = "TCPIP";
        public const string GPIB_INTERFACE = "GPIB";
        public const string USB_INTERFACE = "Usb";

        /// <summary>
        /// Holds the instance from the last GetCardInstance call that matched a known manufacturer,
        /// and stays null until such a call.
        /// </summary>
        public static ICommunication card;

        /// <summary>
        /// Filled by SearchForCards and then pruned in place by FilterListOfDevices, so the two
        /// must run in that order.
        /// </summary>
        private static ArrayList pnList;
        private static string manufacturer;
        private static bool visa32;

        /// <summary>
        /// Read by GetCardInstance to choose a driver, so setting it to any name other than the two
        /// handled ones leaves card unchanged.
        /// </summary>
        public static string Manufacturer
        {
            get { return manufacturer; }
            set { manufacturer = value; }
        }

        /// <summary>
        /// Defaults the manufacturer to one of the two names GetCardInstance handles and selects
        /// the fallback VISA driver.
        /// </summary>
        static HardwareWorker()
        {
            manufacturer = "NationalInstruments";
            visa32 = false;
        }

        #region METODY
        /// <summary>
        /// Matching is exact and case-sensitive, so "usb" returns false while "Usb" returns true.
        /// </summary>
        public static bool InterfaceSupported(string type)
        {
            if ((type == USB_INTERFACE) ||
                (type == GPIB_INTERFACE) ||
                (type == COM_INTERFACE) ||
                (type == ETHERNET_INTERFACE))
                return true;

            return false;
        }

        /// <summary>
        /// Runs three WMI passes, USB controller links, PCI entities and PCMCIA entities, and
        /// appends "Manufacturer | Name | Type" strings to a fresh pnList. It filters and sorts
        /// that list before returning it.
        /// </summary>
        public static ArrayList SearchForCards()
        {
            // vyhledani zarizeni PNP
            pnList = new ArrayList();

            string deviceType; // nove slova pro hledane karty
            System.Management.ManagementObjectCollection.ManagementObjectEnumerator searchedCards;

            #region hledani podle USB
            // Win32_USBControllerDevice rows only link a controller to a device, so each row's
            // Dependent reference has to be resolved through a second query.
            searchedCards = new System.Management.ManagementObjectSearcher("Select * from Win32_USBControllerDevice").Get().GetEnumerator();

            try
            {
                deviceType = "USB";
                while (searchedCards.MoveNext())
                {
                    char symbol = '\u0022';
                    string symbol_string = string.Concat(symbol);

                    System.Management.ManagementObject m1 = (System.Management.ManagementObject)searchedCards.Current;
                    string id = m1["Dependent"].ToString().Replace(symbol_string, "");
                    // Takes the text after the first '=' in the reference, so a path like
                    // Class.DeviceID=value yields value; any text after a second '=' is dropped.
                    string realId = id.Split(new char[] { '=' }).GetValue(1).ToString();

                    System.Management.ManagementObjectCollection.ManagementObjectEnumerator m2 =
                        new System.Management.ManagementObjectSearcher("Select * From Win32_PnPEntity Where DeviceID = '" +
                            realId.Replace("'", "\\'") + "'").Get().GetEnumerator();

                    try
                    {
                        while (m2.MoveNext())
                        {
                            System.Management.ManagementObject m3 = (System.Management.ManagementObject)m2.Current;

                            // Manufacturer may be null in WMI and is replaced by an empty string.
                            // Spaces are removed, so a name with spaces is stored in the joined
                            // form that FilterListOfDevices compares against.
                            string deviceManufacturer = (string)m3.GetPropertyValue("Manufacturer") ?? string.Empty;
                            deviceManufacturer = deviceManufacturer.Replace(" ", "");

                            string name = (string)m3.GetPropertyValue("Name");

                            // The " | " separator is what FilterListOfDevices splits on to recover
                            // the manufacturer field.
                            pnList.Add(deviceManufacturer.Trim() + " | " + name.Trim() + " | " + deviceType);
                        }
                    }
                    finally
                    {
                        // Each inner enumerator is disposed before moving to the next controller
                        // row, so WMI resources do not pile up inside the loop.
                        if (m2 != null)
                            m2.Dispose();
                    }
                }
            }
            finally
            {
                if (searchedCards != null)
                    searchedCards.Dispose();
            }
            #endregion

            #region hledani PCI
            // Queries every PnP entity and keeps only those whose DeviceID starts with the PCI bus
            // prefix.
            searchedCards = new System.Management.ManagementObjectSearcher("Select * from Win32_PnPEntity").Get().GetEnumerator();

            deviceType = "PCI";

            try
            {
                while (searchedCards.MoveNext())
                {
                    System.Management.ManagementObject obj = (System.Management.ManagementObject)searchedCards.Current;
                    string DeviceID = obj.GetPropertyValue("DeviceID").ToString();
                    // Keeps only the first four characters, so "PCI\VEN_..." becomes "PCI\" and
                    // compares equal on the next line.
                    DeviceID = DeviceID.Remove(4, DeviceID.Length - 4);

                    if (DeviceID.Equals("PCI\\"))
                    {
                        string deviceManufacturer = (string)obj.GetPropertyValue("Manufacturer") ?? string.Empty;
                        deviceManufacturer = deviceManufacturer.Replace(" ", "");
                        string name = (string)obj.GetPropertyValue("Name");

                        pnList.Add(deviceManufacturer.Trim() + " | " + name.Trim() + " | " + deviceType);
                    }
                }
            }
            finally
            {
                if (searchedCards != null)
                    searchedCards.Dispose();
            }
            #endregion

            #region karty v PCMCIA slotech
            // Runs a second full PnP scan, this time matching the seven-character PCMCIA bus
            // prefix.
            searchedCards = new System.Management.ManagementObjectSearcher("Select * from Win32_PnPEntity").Get().GetEnumerator();

            deviceType = "PCMCIA";

            try
            {
                while (searchedCards.MoveNext())
                {
                    System.Management.ManagementObject obj = (System.Management.ManagementObject)searchedCards.Current;
                    string DeviceID = obj.GetPropertyValue("DeviceID").ToString();
                    // Truncates to seven characters, so "PCMCIA\..." becomes "PCMCIA\" for the
                    // comparison.
                    DeviceID = DeviceID.Remove(7, DeviceID.Length - 7);

                    if (DeviceID.Equals("PCMCIA\\"))
                    {
                        string deviceManufacturer = (string)obj.GetPropertyValue("Manufacturer") ?? string.Empty;
                        deviceManufacturer = deviceManufacturer.Replace(" ", "");
                        string name = (string)obj.GetPropertyValue("Name");

                        pnList.Add(deviceManufacturer.Trim() + " | " + name.Trim() + " | " + deviceType);
                    }
                }
            }
            finally
            {
                if (searchedCards != null)
                    searchedCards.Dispose();
            }
            #endregion

            // Until this call the list holds every USB, PCI and PCMCIA device, not only candidate
            // cards.
            FilterListOfDevices();

            return pnList;
        }

        /// <summary>
        /// Keeps only entries whose first field equals one of three space-free manufacturer names,
        /// then sorts the survivors.
        /// </summary>
        private static void FilterListOfDevices()
        {
            // Loops over a snapshot array because entries are removed from pnList inside the loop,
            // which would upset index-based traversal of the live list.
            Object[] copy_pnList = pnList.ToArray();

            for (int i = 0; i < copy_pnList.Length; i++)
            {
                string str = (string)copy_pnList[i];
                // Takes the text before the first '|' and trims it, for example "Maker | Card |
                // USB" yields "Maker".
                string m = (str.Split(new char[] { '|' }).GetValue(0)).ToString().Trim();

                bool mightBeGPIBCard = m.Equals("AgilentTechnologies") ||
                                       m.Equals("NationalInstruments") ||
                                       m.Equals("Keithley");

                if (!mightBeGPIBCard)
                    pnList.Remove(str);
            }

            // Sorts with the default comparer on the whole string, so the list is ordered by
            // manufacturer first, then name.
            pnList.Sort();
        }

        /// <summary>
        /// Both handled manufacturers map to the same VISA driver choice. Any other value falls
        /// through and returns whatever card already holds.
        /// </summary>
        public static ICommunication GetCardInstance()
        {
            switch (manufacturer)
            {
                case "AgilentTechnologies":
                    card = VisaInterface();
                    break;

                case "NationalInstruments":
                    card = VisaInterface();
                    break;

                default:
                    break;
            }

            return card;
        }

        /// <summary>
        /// visa32 picks between Visa32Worker and the fallback VisaCommunication. The static
        /// constructor sets it false.
        /// </summary>
        private static ICommunication VisaInterface()
        {
            if (visa32)
                return new Visa32Worker();
            else
                return new FallbackDrivers.VisaCommunication();
        }

        #region GPIB
        /// <summary>
        /// Creates or refreshes the card through GetCardInstance before searching, so the result
        /// depends on the current Manufacturer.
        /// </summary>
        public static List<DeviceInfo> SearchForDevices()
        {
            return SearchForDevices(GetCardInstance());
        }

        /// <summary>
        /// Search for available idenfified devices
        /// </summary>
        /// <returns></returns>
        public static List<DeviceInfo> SearchForDevices(ICommunication gpibCard)
        {
            return SearchForDevicesOnCard(gpibCard);
        }

        /// <summary>
        /// Searches GPIB resources first and TCPIP resources second and concatenates the results.
        /// Serial and USB resources are not searched here.
        /// </summary>
        private static List<DeviceInfo> SearchForDevicesOnCard(object card)
        {
            List<DeviceInfo> devlist = new List<DeviceInfo>();

            // Search for GPIB instruments (Keihley)
            devlist.AddRange(SearchForDevices(card, GPIB_INTERFACE));

            // Search for TCPIP instruments (EMCenter, ....)
            devlist.AddRange(SearchForDevices(card, ETHERNET_INTERFACE));

            return devlist;
        }

        /// <summary>
        /// For each resource matching the interface, gathers an identification string by falling
        /// back through several query methods. A reply from a multi-slot controller is expanded per
        /// slot; any other reply is parsed into one DeviceInfo.
        /// </summary>
        private static List<DeviceInfo> SearchForDevices(object card, object interfaceType)
        {
            List<DeviceInfo> devlist = new List<DeviceInfo>();

            if (card != null)
            {
                ResourcesPool availResources = null;

                // Builds a VISA resource expression such as "GPIB?*INSTR" from the interface name.
                // A null card skips this block and yields an empty list.
                availResources = ((ICommunication)card).SearchForResources(interfaceType + "?*INSTR");
                if (ETHERNET_INTERFACE == (string)interfaceType)
                {
                    //hack for EMCenter 
                    availResources.AddRange(((ICommunication)card).SearchForResources("TCPIP?*SOCKET"));
                }

                //available GPIB :INSTR
                foreach (DeviceResource instr in availResources)
                {
                    // Stays null when every query fails, and the later branches rely on that null
                    // to try further queries.
                    string idnResponse = string.Empty;

                    //identify ETS-Lindgren EMCenter 
                    idnResponse = GetFirstIDNResponse(instr);

                    //Hack for Keithley GPIB (address on GPIB could be 0-31)                    
                    if (GPIB_INTERFACE == (string)interfaceType)
                    {
                        // GPIB falls back first to "ID?" and only then to "*IDN?\n". Each attempt
                        // opens and closes its own connection on the card.
                        if (idnResponse == null) idnResponse = QueryIDResponse(card, instr);
                        if (idnResponse == null) idnResponse = QueryIDNResponse(card, instr);

                        // Compares case-insensitively after leading whitespace. On a match, slot
                        // entries replace the single controller entry and the loop moves to the
                        // next resource.
                        if (idnResponse != null && idnResponse.TrimStart(null).ToUpper().StartsWith("ETS Lindgren EMCenter".ToUpper()))
                        {
                            devlist.AddRange(QueryForDataForEMCenter(card, interfaceType, instr));
                            continue;
                        }
                    }

                    //Hack for EMCenter *IDN? should be terminated
                    if ((ETHERNET_INTERFACE == (string)interfaceType) && (idnResponse == null))
                    {
                        // Used only for TCPIP when the first query returned nothing: sends a bare
                        // newline and reads whatever the device returns as its identification.
                        try
                        {
                            ((ICommunication)card).OpenConnection((DeviceResource)instr);

                            ((ICommunication)card).Write("\n");

                            idnResponse = ((ICommunication)card).ReadString(false);

                            ((ICommunication)card).CloseConnection();
                        }
                        catch (Exception e)
                        {
                            // The exception is logged and idnResponse stays null, so the resource
                            // is still handled below as an unidentified device.
                            Log.Error("Device detection: *IDN\n query error", e);
                        }

                        if (idnResponse != null && idnResponse.TrimStart(null).ToUpper().StartsWith("ETS Lindgren EMCenter".ToUpper()))
                        {
                            devlist.AddRange(QueryForDataForEMCenter(card, interfaceType, instr));
                            continue;
                        }
                    }

                    // A null or unparsable reply gets a placeholder DeviceInfo with both
                    // Manufacturer and Model set to "Unknown".
                    DeviceInfo dev = ParseIDNString(idnResponse);
                    if (dev == null)
                    {
                        dev = new DeviceInfo();
                        dev.Manufacturer = "Unknown";
                        dev.Model = "Unknown";
                    }
                    
                    dev.Interface = (string)interfaceType;
                    // For socket resources the separator is collapsed, so "host::5025" is stored
                    // as "host:5025".
                    dev.Address = instr.DeviceAddress;
                    //cut-off ::SOCKET for Ethernet
                    if (instr.SessionType == "SOCKET")
                        dev.Address = dev.Address.Replace("::", ":");

                    //don't add unknown Ethernet devices                 
                    if (!((string)interfaceType == ETHERNET_INTERFACE && dev.Manufacturer == "UNKNOWN"))
                        devlist.Add(dev);
                }
            }

            return devlist;
        }


        /// <summary>
        /// Opens one connection to the controller and polls slots 1 to 7 with a slot-prefixed
        /// "*IDN?". Only slots whose reply parses are added, each tagged with its slot number and
        /// the controller's address.
        /// </summary>
        private static List<DeviceInfo> QueryForDataForEMCenter(object ICommunication, object interfaceType, object instr)
        {
            List<DeviceInfo> devlist = new List<DeviceInfo>();
            // A null card or resource returns an empty list, and the caller then adds nothing for
            // this controller.
            if (ICommunication == null || instr == null) return devlist;
            int maxEMCenterSlots = 7;
            try
            {
                ((ICommunication)ICommunication).OpenConnection((DeviceResource)instr);

                // For slot 3 the command sent is "3:*IDN?\n".
                for (int i = 1; i <= maxEMCenterSlots; i++)
                {
                    ((ICommunication)ICommunication).Write(i + ":*IDN?\n");
                    string idnResponse = ((ICommunication)ICommunication).ReadString(false);
                    // Replies beginning with "ERROR", ignoring case and leading whitespace, mean
                    // no module answered in that slot, so the slot is skipped.
                    if (idnResponse != null && !idnResponse.TrimStart(null).ToUpper().StartsWith("ERROR"))
                    {
                        DeviceInfo dev = ParseIDNString(idnResponse);
                        if (dev == null)
                            continue;
                        dev.Slot = i.ToString();
                        dev.Interface = (string)interfaceType;
                        dev.Address = ((DeviceResource)instr).DeviceAddress;
                        devlist.Add(dev);
                    }
                }

                ((ICommunication)ICommunication).CloseConnection();
            }
            catch (Exception e)
            {
                // Logging here ends the slot loop early, and slots already collected are still
                // returned.
                Log.Error("Device detection: *IDN\n query error", e);
            }

            return devlist;
        }


        /// <summary>
        /// Queries the resource through its own DeviceConnection instead of the card, building an
        /// upper-case "TYPE::ADDRESS::SESSION" string. It returns null on a null resource or any
        /// failure.
        /// </summary>
        private static string GetFirstIDNResponse(object instrResource)
        {
            string idn = null;

            if (instrResource != null)
            {
                #region HUGE HACK to support ETS Lindgren EMCenter connected over LXI LAN
                try
                {
                    // Upper-casing turns a session such as "socket" into "SOCKET", so the string
                    // is in the same form the socket checks in SearchForDevices use.
                    Elvadex.Hardware.Visa.DeviceConnection testDevice = new Elvadex.Hardware.Visa.DeviceConnection((((DeviceResource)instrResource).InterfaceType + "::" + ((DeviceResource)instrResource).DeviceAddress + "::" + ((DeviceResource)instrResource).SessionType).ToUpper());
                    testDevice.Open();
                    testDevice.Write("*IDN?", true);
                    idn = testDevice.ReadString(true);
                    testDevice.Close();
                }
                catch (Exception e)
                {
                    Log.Error("Device detection: IDN query error", e);
                }
                #endregion
            }

            return idn;
        }

        /// <summary>
        /// Shared open–write–read–close sequence for the GPIB fallbacks. It returns null if either
        /// argument is null or any step throws, and only the message logged differs between
        /// callers.
        /// </summary>
        private static string QueryForResponse(object ICommunication, object instr, string queryCmd, string errorMessage)
        {
            string idn = null;

            if (ICommunication != null && instr != null)
            {
                #region GPIB code
                try
                {
                    ((ICommunication)ICommunication).OpenConnection((DeviceResource)instr);

                    ((ICommunication)ICommunication).Write(queryCmd);

                    idn = ((ICommunication)ICommunication).ReadString(false);

                    ((ICommunication)ICommunication).CloseConnection();
                }
                catch (Exception e)
                {
                    Log.Error(errorMessage, e);
                }
                #endregion
            }

            return idn;
        }

        /// <summary>
        /// Sends "ID?" without a trailing newline, unlike the "*IDN?\n" sent by QueryIDNResponse.
        /// </summary>
        private static string QueryIDResponse(object ICommunication, object instr)
        {
            return QueryForResponse(ICommunication, instr, "ID?", "Device detection: ID query error");
        }
        private static string QueryIDNResponse(object ICommunication, object instr)
        {
            return QueryForResponse(ICommunication, instr, "*IDN?\n", "Device detection: *IDN\n query error");
        }

        /// <summary>
        /// Parse *IDN? response
        /// </summary>
        public static DeviceInfo ParseIDNString(string idn)
        {
            if (string.IsNullOrEmpty(idn))
                return null;

            #region RT
            if (idn.StartsWith("D.A.R.E!! RadiTower"))
            {
                DeviceInfo rt = new DeviceInfo();
                rt.IDNResponse = idn;
                rt.Manufacturer = "DARE!!";
                rt.Model = "RadiTower";
                rt.SerialNo = "";
                // The version is whatever is left after the fixed prefix is removed, with trailing
                // whitespace trimmed.
                rt.Version = idn.Replace("D.A.R.E!! RadiTower version ", "").TrimEnd(null);
                return rt;
            }
            #endregion

            #region HD-GmbH Amplifier (special case)
            // Leading whitespace is ignored for this prefix only. The DeviceInfo gets fixed
            // manufacturer and model values and blank serial and version.
            if (idn.TrimStart(null).StartsWith("E - S"))
            {
                DeviceInfo d2 = new DeviceInfo();
                d2.IDNResponse = idn;
                d2.Manufacturer = "HD-GmbH";
                d2.Model = "HD100";
                d2.SerialNo = "";
                d2.Version = "";
                return d2;
            }
            #endregion

            // Split once here and reused by every comma-based branch below.
            var parts = idn.Split(new char[] { ',' });

            #region ETS, EM Electronics, maturo
            // The third prefix is compared case-insensitively, the first two case-sensitively.
            // Model and version are filled only when enough fields exist.
            if (idn.StartsWith("ETS-Lindgren") ||
                idn.StartsWith("EM Electronics") ||
                idn.ToLower().StartsWith("maturo"))
            {
                DeviceInfo ets = new DeviceInfo();
                ets.IDNResponse = idn;
                ets.Manufacturer = parts[0].Trim();
                if (parts.Length > 1)
                    ets.Model = parts[1].Trim();
                ets.SerialNo = "";
                if (parts.Length > 2)
                    ets.Version = parts[2].Trim();
                return ets;
            }
            #endregion

            #region Generic instrument
            // Four or more fields are read as manufacturer, model, serial, version, and any fields
            // after the fourth are ignored. For example "Maker,M1,SN42,1.0\n" yields version
            // "1.0".
            if (parts.Length > 3)
            {
                string quote = '"'.ToString();

                if (parts[0][0] == '"')
                    parts[0] = parts[0].Remove(0, 1);
                // Replace removes every newline and quote in the fourth field, not only trailing
                // ones.
                if (parts[3].EndsWith("\n"))
                    parts[3] = parts[3].Replace("\n", null);
                if (parts[3].EndsWith(quote))
                    parts[3] = parts[3].Replace(quote, null);

                DeviceInfo dev = new DeviceInfo();
                dev.IDNResponse = idn;
                dev.Manufacturer = parts[0].Trim();
                dev.Model = parts[1].Trim();
                dev.SerialNo = parts[2].Trim();
                dev.Version = parts[3].Trim();
                return dev;
            }
            #endregion

            #region Frankonia
            // Exactly three fields: a first field equal to the checked name, ignoring case, gives
            // model and serial from fields two and three. Otherwise field one becomes the model
            // under a fixed manufacturer name.
            if (parts.Length == 3)
            {
                DeviceInfo f = new DeviceInfo();
                f.IDNResponse = idn;

                if (parts[0].Trim().ToLower().Equals("frankonia".ToLower()))
                {
                    f.Manufacturer = "Frankonia";
                    f.Model = parts[1].Trim();
                    f.SerialNo = parts[2].Trim();
                }
                else
                {
                    #region HP
                    f.Manufacturer = "Hewlett Packard";
                    f.Model = parts[0].Trim();
                    f.SerialNo = "";
                    #endregion
                }

                f.Version = "";
                return f;
            }
            #endregion

            #region Keysight Technologies
            // Two fields are read as manufacturer and model only, with blank serial and version.
            if (parts.Length == 2)
            {
                DeviceInfo d4 = new DeviceInfo();
                d4.IDNResponse = idn;
                d4.Manufacturer = parts[0].Trim();
                d4.Model = parts[1].Trim();
                d4.SerialNo = "";
                d4.Version = "";
                return d4;
            }
            #endregion
            // Reached for a single field with no recognised prefix, which callers treat as an
            // unidentified device.
            return null;
        }
        #endregion

        /// <summary>
        /// Parse *OPT? response to List
        /// </summary>
        /// <param name="opt">*OPT response</param>
        /// <returns>Option List</returns>
        public static List<string> ParseOPTString(string opt)
        {
            if (opt == null)
                return null;

            var parts = opt.Split(new char[] { ',' });
            List<string> res = new List<string>();
            if (parts != null)
            {
                foreach (var str in parts)
                {
                    // Each option is trimmed, so "A01, B02" gives "A01" and "B02".
                    res.Add(str.Trim());
                }
            }
            return res;
        }

        public static string GetCaller()
        {
            // Frame 2 skips GetCaller and its direct caller, so the result names the module of the
            // caller's caller. For example "Daltalix.Hardware.Foo.dll" becomes "Foo".
            return new System.Diagnostics.StackFrame(2, true).GetMethod().Module.Name.Replace("Daltalix.Hardware.", "").Replace(".dll", "");
        }
        #endregion
    }
}
