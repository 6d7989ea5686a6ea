/*
 * Static helpers for the RALDEZA frames. They map a PDU code to an operation name and an operation
 * name to the reply code. They split a frame's hex tag text into typed Tag objects chosen by OID,
 * skipping unknown OIDs. They write a config line back to the device, and log the data or
 * SetResponse message as JSON. No state is kept between calls; each helper works only through the
 * session it is given.
 */
using Newtonsoft.Json;
using SensorHub.Servers.JsonFormat;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SensorHub.Servers.Commands.RALDEZACommands
{
    public class Common
    {
        public static string getOpeTypeByPdu(string pdu)
        {
            // The TryParse result is ignored, so text that is not hex (such as "ZZ") leaves code
            // at 0, which falls to "Unknown", as does any code above 0x06.
            int.TryParse(pdu, NumberStyles.HexNumber, null, out int code);
            switch (code)
            {
                case 0x01: return "GetRequest";
                case 0x02: return "GetResponse";
                case 0x03: return "SetRequest";
                case 0x04: return "SetResponse";
                case 0x05: return "TrapRequest";
                case 0x06: return "TrapResponse";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// The code of the response that answers a request; a 433 MHz deploy, answered through its
        /// hub, also sets bit 0x80.
        /// </summary>
        public static byte getRespOperType(string opeType, bool is433)
        {
            byte code;
            switch (opeType)
            {
                case "GetRequest": code = 0x02; break;
                case "SetRequest": code = 0x04; break;
                case "TrapRequest": code = 0x06; break;
                default: code = 0x00; break;
            }
            // For example, TrapRequest gives 0x06 on NB and 0x86 on 433, while an unknown type
            // gives 0x00 or 0x80.
            return (byte)(is433 ? code | 0x80 : code);
        }

        /// <summary>
        /// Splits tag data into tags: an 8-digit OID, a 4-digit value length in bytes, then the value.
        /// </summary>
        public static List<Tag> getTags(string tagData, RaldezaSession session)
        {
            List<Tag> tags = new List<Tag>();
            int i = 0;
            // A tag needs at least its 12-digit header; trailing text shorter than that is dropped
            // without a log.
            while (i + 12 <= tagData.Length)
            {
                string oid = tagData.Substring(i, 8);
                // A length that is not hex throws a FormatException that leaves this method; four
                // digits cap the value at 0xFFFF bytes.
                int length = Convert.ToInt32(tagData.Substring(i + 8, 4), 16);
                // A value cut short by the end of the data is kept as far as it goes. For example,
                // "1000005100031A0C0D" has OID 10000051 and length 3, giving value "1A0C0D" and
                // moving i to 18.
                string value = tagData.Substring(i + 12, Math.Min(length * 2, tagData.Length - i - 12));
                // The index moves by the declared length even when the value was cut short, so the
                // loop always ends.
                i += 12 + length * 2;
                Tag tag = oid switch
                {
                    "10000051" => new SystemDateTag(),
                    "60000020" => new UploadTag(),
                    "60000200" => new CellTag(),
                    "60000400" => new PCITag(),
                    "60000401" => new RSRPTag(),
                    "60000402" => new SNRTag(),
                    "10000100" => new SensorException0Tag(),
                    "10000101" => new SensorException1Tag(),
                    "10000150" => new SensorStartupTag(),
                    _ => null
                };
                if (tag == null)
                {
                    session.Logger.Info("未知标签：oid：" + oid);
                    // The index has already moved past this tag, so skipping it leaves the
                    // following tags aligned.
                    continue;
                }
                tag.Oid = oid;
                // Length keeps the declared byte count even where Value holds fewer digits.
                tag.Length = length;
                tag.Value = value;
                tags.Add(tag);
            }
            return tags;
        }

        public static void sendConfig(RaldezaSession session, string devCode, string deptCode, string deploy, byte[] body)
        {
            // One space-separated text line; Convert.ToHexString writes uppercase digits, so body
            // bytes 0x06 and 0x94 give "0694".
            session.Send(devCode + " " + deptCode + " " + deploy + " " + Convert.ToHexString(body) + "\r\n");
        }

        /// <summary>
        /// Writes the data message to the log, which stands in for the message queue downstream.
        /// </summary>
        public static void sendMessage(RaldezaSession session, string devType, string devCode, int cell, int pci, int? rsrp, int? snr,
            List<string> alarms, List<DatasJson> datas, List<string> devInfo)
        {
            // JSON keys follow the anonymous object's property order. Null rsrp or snr are written
            // as null under Newtonsoft's defaults.
            session.Logger.Info(JsonConvert.SerializeObject(new { devType, devCode, mType = "Data", cell, pci, rsrp, snr, alarms, datas, devInfo }));
        }

        public static void sendSetResponse(RaldezaSession session, string devCode, string devType)
        {
            // A SetResponse message carries only the device type, the device code and mType.
            session.Logger.Info(JsonConvert.SerializeObject(new { devType, devCode, mType = "SetResponse" }));
        }
    }
}
