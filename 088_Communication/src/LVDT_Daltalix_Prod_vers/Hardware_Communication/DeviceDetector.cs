/*
 * Finds VISA instruments on GPIB, TCPIP and USB by listing resource strings with viFindRsrc and
 * viFindNext, sending *IDN? to each one, and turning the reply into DeviceInfo records with
 * interface and address filled in. FindInstruments brackets the whole scan with Init and Deinit,
 * so the search helpers rely on SessionHandle being open between those calls. An ETS Lindgren
 * EMCenter reply is treated as a chassis whose slots are queried one by one. ParseIDNString maps
 * replies to fields by vendor prefix and comma count, and ParseOPTString splits an option list.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Communication
{
    public class DeviceDetector : VisaSession
    {
        /// <summary>
        /// GPIB is probed first with a bare pattern. If VISA reports resource-not-found, the GPIB
        /// search is skipped; any other status goes to HandleStatus before the full GPIB search.
        /// TCPIP and USB are always searched, so results come back in GPIB, TCPIP, USB order.
        /// </summary>
        public List<DeviceInfo> FindInstruments()
        {
            Init();

            List<DeviceInfo> resList = new List<DeviceInfo>();

            uint foundFindList;
            int retByKey;
            byte[] instrDescription = new byte[256];
            // This call only tests whether any GPIB resource exists; its find handle, count and
            // description are not used further.
            int retValue = visa32.viFindRsrc(SessionHandle, "GPIB?*", out foundFindList, out retByKey, instrDescription);

            //searching
            if (retValue != (int)NationalInstruments.VisaNS.VisaStatusCode.ErrorResourceNotFound)
            {
                HandleStatus(retValue);
                resList.AddRange(this.SearchDevicesOnStandardInterface(Comunication.Interfaces.GPIB));
            }

            resList.AddRange(this.SearchDevicesOnStandardInterface(Comunication.Interfaces.TCPIP));
            resList.AddRange(this.SearchDevicesOnStandardInterface(Comunication.Interfaces.USB));

            Deinit();

            return resList;
        }

        private List<DeviceInfo> SearchDevicesOnStandardInterface(Comunication.Interfaces interf)
        {
            // The pattern is built from the enum name, for example "TCPIP?*". For USB it becomes
            // "USB?*INSTR", so only INSTR resources on that bus are matched.
            string findPattern = interf + "?*";
            if (interf == Comunication.Interfaces.USB)
                findPattern += "INSTR";

            return this.SearchDevices(findPattern);
        }

        /// <summary>
        /// viFindRsrc returns the match count in retByKey and the first resource string in
        /// instrDescription. Each later string is fetched into the same buffer with viFindNext.
        /// </summary>
        private List<DeviceInfo> SearchDevices(string searchPattern)
        {
            List<DeviceInfo> resList = new List<DeviceInfo>();

            //found particular resource strings
            uint foundFindList;
            int retByKey;
            byte[] instrDescription = new byte[256];
            string cmdString = "*IDN?\n";

            int retValue = visa32.viFindRsrc(SessionHandle, searchPattern, out foundFindList, out retByKey, instrDescription);

            if (retValue != (int)NationalInstruments.VisaNS.VisaStatusCode.ErrorResourceNotFound)
            {
                HandleStatus(retValue);
            }

            // One pass per match. A resource whose query fails or whose reply can't be parsed is
            // skipped without stopping the scan.
            for (int i = 0; i < retByKey; i++)
            {
                // Re-read on every pass because viFindNext overwrites the shared buffer with the
                // next resource string.
                string instrString = ToAsciiString(instrDescription);
                //request identification + ignore comm errors
                string idnResp = TryGetIDNString(instrString, cmdString);
                if (idnResp != null)
                {
                    //space in front of the manufacturer name is ignored
                    if (idnResp.TrimStart().ToUpper().StartsWith("ETS Lindgren EMCenter".ToUpper()))
                    {
                        // The chassis reply itself is not added. Only the per-slot replies
                        // gathered by SearchEtsLindgrenEmCenterDevices become entries.
                        resList.AddRange(SearchEtsLindgrenEmCenterDevices(instrString));
                    }
                    else
                    {
                        // Returns null for replies in none of the known formats, so those
                        // instruments are left out of the result.
                        DeviceInfo currentDeviceInfo = ParseIDNString(idnResp);
                        if (currentDeviceInfo != null)
                        {
                            SetInterfaceAndAddress(currentDeviceInfo, instrString);

                            resList.Add(currentDeviceInfo);
                        }
                    }
                }

                //move on to the next resource of the find list
                if ((i + 1) != retByKey)
                {
                    // Skipped after the last match, so viFindNext is called exactly retByKey - 1
                    // times.
                    HandleStatus(visa32.viFindNext(foundFindList, instrDescription));
                }
            }
            return resList;
        }

        /// <summary>
        /// Both parameters are typed object and cast inside, so callers must pass a DeviceInfo and
        /// a string resource name.
        /// </summary>
        private static void SetInterfaceAndAddress(object objectWithFields, object instrString)
        {
            Comunication.Interfaces parsedInterface;
            string parsedAddress;

            ParseInterfaceAndAddress((string)instrString, out parsedInterface, out parsedAddress);
            ((DeviceInfo)objectWithFields).Interface = parsedInterface.ToString();

            ((DeviceInfo)objectWithFields).Address = parsedAddress;
        }

        /// <summary>
        /// Queries slots 1 to 7 of a chassis over one connection, sending the slot number before
        /// the query, for example "3:*IDN?\n" for slot 3. Every entry gets the chassis's interface
        /// and address and differs only by Slot. An exception stops the remaining slots, but
        /// entries collected before it are still returned.
        /// </summary>
        private static List<DeviceInfo> SearchEtsLindgrenEmCenterDevices(object instrString)
        {
            List<DeviceInfo> resList = new List<DeviceInfo>();

            int slot;
            int MAX_SLOTS = 7;

            #region Device Connection
            string comDevice = ((string)instrString);

            try
            {
                DeviceConnection devCon = new DeviceConnection(comDevice);
                devCon.Open();

                for (slot = 1; slot <= MAX_SLOTS; slot++)
                {
                    devCon.Write(slot + ":*IDN?\n");
                    string cmdResponse = devCon.ReadString();

                    // A reply starting with ERROR, ignoring leading spaces and case, is taken to
                    // mean the slot is empty.
                    if (
                          (cmdResponse != null) &&
                          (!cmdResponse.TrimStart().ToUpper().StartsWith("ERROR"))
                        )
                    {
                        DeviceInfo currentDeviceInfo = ParseIDNString(cmdResponse);
                        if (currentDeviceInfo == null)
                            continue;
                        currentDeviceInfo.Slot = slot.ToString();
                        SetInterfaceAndAddress(currentDeviceInfo, comDevice);
                        resList.Add(currentDeviceInfo);
                    }
                }

                devCon.Close();
            }
            catch (Exception err)
            {
                OnInformListeners("Device detection: *IDN?\n query error", err);
            }
            #endregion

            return resList;
        }

        /// <summary>
        /// Opens a fresh connection to the resource, writes the command, reads one reply and closes
        /// it. Any exception is passed to OnInformListeners and null is returned, which makes
        /// SearchDevices skip that resource.
        /// </summary>
        private string TryGetIDNString(string instrString, string cmdString)
        {
            string comDevice = instrString;
            try
            {
                DeviceConnection devCon = new DeviceConnection(comDevice);

                devCon.Open();

                /// send request
                devCon.Write(cmdString);

                /// read response
                string request = devCon.ReadString();

                devCon.Close();

                return request;
            }
            catch (Exception err)
            {
                OnInformListeners("Device detection: " + cmdString + " query error", err);
            }
            return null;
        }

        private static void OnInformListeners(object message, object error)
        {
        }

        /// <summary>
        /// Asks VISA to split a resource name into interface type, board number, resource class,
        /// name and alias, and prints each part to the console; nothing is returned.
        /// </summary>
        protected void ParseRsrc(string rscName)
        {
            short viInterfaceType;
            short viInterfaceBoardNumber;
            byte[] viResourceClass = new byte[256];
            byte[] viResourceName = new byte[256];
            byte[] viAliasIfExists = new byte[256];

            visa32.viParseRsrc(SessionHandle,
                rscName,
                out viInterfaceType,
                out viInterfaceBoardNumber,
                viResourceClass,
                viResourceName,
                viAliasIfExists);

            Console.WriteLine(viInterfaceType);
            Console.WriteLine(viInterfaceBoardNumber);
            Console.WriteLine(ToAsciiString(viResourceClass));
            Console.WriteLine(ToAsciiString(viResourceName));
            Console.WriteLine(ToAsciiString(viAliasIfExists));
        }

        /// <summary>
        /// Chooses a format by prefix first, then by the number of comma-separated fields. Null or
        /// empty input gives null, and so does a reply with no comma that matches no known prefix.
        /// </summary>
        public static DeviceInfo ParseIDNString(string idn)
        {
            if (string.IsNullOrEmpty(idn))
                return null;

            #region D.A.R.E!! RadiTower
            // This reply has no commas, so Version is whatever remains after removing the
            // "D.A.R.E!! RadiTower version " text. For example, "D.A.R.E!! RadiTower version 1.2"
            // gives Version "1.2".
            if (idn.StartsWith("D.A.R.E!! RadiTower"))
            {
                ///no comma
                DeviceInfo currentDevice = new DeviceInfo();

                currentDevice.IDNResponse = idn;
                currentDevice.Manufacturer = "DARE!!";
                currentDevice.Model = "RadiTower";
                currentDevice.SerialNo = "";
                currentDevice.Version = idn.Replace("D.A.R.E!! RadiTower version ", "").TrimEnd(new char[] { });

                return currentDevice;
            }
            #endregion

            string[] parsed = idn.Split(new char[] { ',' });

            #region ETS-Lindgren / EM Electronics
            // Manufacturer always comes from the first field. Model and Version come from fields 1
            // and 2 only when they exist, and SerialNo stays blank.
            if (idn.StartsWith("ETS-Lindgren") || idn.StartsWith("EM Electronics"))
            {
                DeviceInfo currentDevice = new DeviceInfo();

                currentDevice.IDNResponse = idn;
                currentDevice.Manufacturer = parsed[0].Trim();
                if (parsed.Length > 1)
                    currentDevice.Model = parsed[1].Trim();

                ///no information
                currentDevice.SerialNo = "";
                if (parsed.Length > 2)
                    currentDevice.Version = parsed[2].Trim();

                return currentDevice;
            }
            #endregion

            #region Common Device Manufacturer
            DeviceInfo result;
            // With four or more fields, a leading quote on the manufacturer and the newline and
            // quotes on field 3 are removed. Fields after index 3 are ignored. Tracing the example
            // below gives HEWLETT-PACKARD, 34970A, 0, 2.0-2.0-1.0.
            if (parsed.Length > 3)
            {
                string quote = '"'.ToString();

                //"HEWLETT-PACKARD",34970A,0,2.0-2.0-1.0\n
                if (parsed[0][0] == '"')
                    parsed[0] = parsed[0].Remove(0, 1);

                if (parsed[3].EndsWith("\n"))
                    parsed[3] = parsed[3].Replace("\n", string.Empty);

                if (parsed[3].EndsWith(quote))
                    parsed[3] = parsed[3].Replace(quote, string.Empty);

                result = new DeviceInfo();
                result.IDNResponse = idn;
                if (parsed.Length > 0)
                    result.Manufacturer = parsed[0].Trim();
                if (parsed.Length > 1)
                    result.Model = parsed[1].Trim();
                if (parsed.Length > 2)
                    result.SerialNo = parsed[2].Trim();
                if (parsed.Length > 3)
                    result.Version = parsed[3].Trim();

                return result;
            }
            else if (parsed.Length == 3)
            {
                // With three fields, a Frankonia manufacturer, matched without regard to case,
                // supplies model and serial. Any other three-field reply is labelled Hewlett
                // Packard, with the first field taken as the model and the other two dropped.
                result = new DeviceInfo();
                result.IDNResponse = idn;

                if (parsed[0].Trim().ToLower() == "Frankonia".ToLower())
                {
                    result.Manufacturer = "Frankonia";
                    result.Model = parsed[1].Trim();
                    result.SerialNo = parsed[2].Trim();
                    result.Version = string.Empty;
                }
                else
                {
                    result.Manufacturer = "Hewlett Packard";
                    result.Model = parsed[0].Trim();
                    result.SerialNo = string.Empty;
                    result.Version = string.Empty;
                }
                return result;
            }
            else if (parsed.Length == 2)
            {
                // With two fields, they are read as manufacturer and model.
                result = new DeviceInfo();
                result.IDNResponse = idn;
                result.Manufacturer = parsed[0].Trim();
                result.Model = parsed[1].Trim();
                result.SerialNo = string.Empty;
                result.Version = string.Empty;
                return result;
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Splits on commas and trims each item, so "A, B ,C" gives A, B, C. Null input gives null,
        /// and an empty string gives a list holding one empty item.
        /// </summary>
        public static List<string> ParseOPTString(string opt)
        {
            if (opt != null)
            {
                string[] opta = opt.Split(new char[] { ',' });
                List<string> lst = new List<string>();
                foreach (string s in opta)
                {
                    lst.Add(s.Trim());
                }
                return lst;
            }
            return null;
        }
    }
}
