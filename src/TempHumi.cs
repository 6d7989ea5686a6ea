/*
 * Handles one parsed frame from a temperature and humidity device, read from ten positional
 * parameters. A set-response is only acknowledged. Any other frame has its tag list decoded into
 * one reading, which goes out through Common.sendMessage, and then a config reply is sent. Each
 * tag overwrites shared locals as it is met, so the last sample of an upload and the last tag of
 * each kind win. Tag order matters: a SystemDateTag must come before the upload tags, because
 * collectDate is joined with the collect time when an upload tag is handled.
 */
using Newtonsoft.Json;
using SensorHub.Servers;
using SensorHub.Servers.Commands.RALDEZACommands;
using SensorHub.Servers.JsonFormat;
using SuperSocket.SocketBase.Command;
using SuperSocket.SocketBase.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SensorHub.TempHumi
{
    public class TempHumi : CommandBase<RaldezaSession, StringRequestInfo>
    {
        public override void ExecuteCommand(RaldezaSession session, StringRequestInfo requestInfo)
        {
            // Parameters must hold at least ten entries, or indexing throws before any reply is
            // sent.
            string factoryCode = requestInfo.Parameters[0];
            string version = requestInfo.Parameters[1];
            string frameLen = requestInfo.Parameters[2];
            string devCode = requestInfo.Parameters[3];
            string deptCode = requestInfo.Parameters[4];
            string devType = requestInfo.Parameters[5];
            string pdu = requestInfo.Parameters[6];
            string simType = requestInfo.Parameters[7];
            string tagData = requestInfo.Parameters[8];
            // The "-" check runs before logging and decoding; such a frame only gets the reply and
            // the session is closed.
            string deploy = requestInfo.Parameters[9];
            if (deploy.Contains("-"))
            {
                session.Send("HTTP/1.1 200 OK\r\n\r\n\r\n");
                session.Close();
                return;
            }

            string devTypeDict = "TempHumi";
            string devTypeName = "温湿度监测仪";
            string opeType = Common.getOpeTypeByPdu(pdu);
            session.Logger.Info("AD接收数据:" + requestInfo.Body);
            session.Logger.Info("设备类型:" + devTypeName);
            session.Logger.Info("操作类型:" + opeType);
            session.Logger.Info("会话:" + session.HubAddr + "," + session.SessionID);

            // A SetResponse gets only the acknowledgement, with no tag decoding, no data message
            // and no config reply.
            if (opeType == "SetResponse")
            {
                Common.sendSetResponse(session, devCode, devTypeDict);
            }
            else
            {

                List<Tag> tags = Common.getTags(tagData, session);
                // These starting values equal the DefaultValue attributes on TempHumiDatasJson. A
                // channel that reports nothing is therefore left out of the serialized JSON.
                float temperature = -127;
                float humidity = -1;
                string uptime = "";
                string collectDate = "";
                int cell = -1;
                int pci = -1;
                // rsrp and snr stay null when their tags are absent, unlike cell and pci, which
                // fall back to -1.
                int? rsrp = null;
                int? snr = null;
                List<string> alarms = new List<string>();
                List<DatasJson> datas = new List<DatasJson>();
                List<string> devInfo = new List<string>();

                foreach (Tag _tag in tags)
                {
                    // Upload tags are routed by BizType here, matching the values that the
                    // handlers' isThisTag checks.
                    if (_tag is UploadTag)
                    {
                        UploadTag tag = _tag as UploadTag;
                        switch (tag.BizType)
                        {
                            case 0x08:
                                TagHandler temp = new TempTagHandler();
                                temp.resolve(_tag, session);
                                // collectDate is the value from the last SystemDateTag seen so
                                // far, or empty if none came yet. A combined string that does not
                                // parse makes Convert.ToDateTime throw.
                                DateTime tmpDt = Convert.ToDateTime(collectDate + " " + temp.CollecTime);
                                for (int i = 0; i < temp.DataList.Count; i++)
                                {
                                    // Sample i lies i*Interval minutes after the collect time.
                                    // With 10:00, an Interval of 15 and three samples, the loop
                                    // ends with uptime at 10:30 and temperature holding the third
                                    // value.
                                    DateTime tagDate = tmpDt.AddMinutes(i * temp.Interval);
                                    // Builds a 14-digit year-month-day-hour-minute-second string
                                    // from the sample time.
                                    uptime = tagDate.ToString("yyyy") + tagDate.ToString("MM") + tagDate.ToString("dd") + tagDate.ToString("HH") + tagDate.ToString("mm") + tagDate.ToString("ss");
                                    temperature = (float)temp.DataList[i];
                                }
                                break;
                            case 0x11:
                                TagHandler humi = new HumiTagHandler();
                                humi.resolve(_tag, session);
                                // Same timing rule for humidity. When both channels upload, uptime
                                // comes from whichever upload tag appears later in the list.
                                DateTime tmpDt_ = Convert.ToDateTime(collectDate + " " + humi.CollecTime);
                                for (int i = 0; i < humi.DataList.Count; i++)
                                {
                                    DateTime tagDate = tmpDt_.AddMinutes(i * humi.Interval);
                                    uptime = tagDate.ToString("yyyy") + tagDate.ToString("MM") + tagDate.ToString("dd") + tagDate.ToString("HH") + tagDate.ToString("mm") + tagDate.ToString("ss");
                                    humidity = (float)humi.DataList[i];
                                }
                                break;
                            default:
                                session.Logger.Info("未知业务类型！");
                                break;
                        }
                    }
                    else if (_tag is CellTag)
                    {
                        CellTag tag = _tag as CellTag;
                        cell = tag.Cell;
                    }
                    else if (_tag is PCITag)
                    {
                        PCITag tag = (PCITag)_tag;
                        pci = tag.PCI;
                    }
                    else if (_tag is RSRPTag)
                    {
                        RSRPTag tag = (RSRPTag)_tag;
                        rsrp = (int)tag.RSRP;
                    }
                    else if (_tag is SNRTag)
                    {
                        SNRTag tag = (SNRTag)_tag;
                        snr = (int)tag.SNR;
                    }
                    else if (_tag is SystemDateTag)
                    {
                        SystemDateTag tag = _tag as SystemDateTag;
                        collectDate = tag.CollectDate;
                    }
                    else if (_tag is SensorException0Tag)
                    {
                        SensorException0Tag tag = _tag as SensorException0Tag;
                        int state = tag.state;
                        // A state of 0 adds no alarm, so only non-zero channel states reach
                        // getTempHumiAlarm.
                        if (state != 0)
                        {
                            alarms.Add(getTempHumiAlarm(state));
                            session.Logger.Info("通道一发送容错信息：oid：" + _tag.Oid + ";value:" + state);
                        }
                    }
                    else if (_tag is SensorException1Tag)
                    {
                        SensorException1Tag tag = _tag as SensorException1Tag;
                        int state = tag.state;
                        if (state != 0)
                        {
                            // Channel two is shifted by 3 into the humidity names, so state 1 maps
                            // to 4, "HumidityFail".
                            alarms.Add(getTempHumiAlarm(state + 3));
                            session.Logger.Info("通道二发送容错信息：oid：" + _tag.Oid + ";value:" + state);
                        }
                    }
                    else if (_tag is SensorStartupTag)
                    {
                        SensorStartupTag tag = _tag as SensorStartupTag;
                        string vimei = tag.IMEI;
                        string viccid = tag.ICCID;
                        // IMEI is added before ICCID, and each further startup tag appends another
                        // pair.
                        devInfo.Add(vimei);
                        devInfo.Add(viccid);
                        session.Logger.Info("设备开机上报，设备编号DEVCODE：" + devCode + " IMEI:" + vimei + " ICCID:" + viccid);
                    }
                }
                // Exactly one data entry is sent, holding the last uptime, temperature and
                // humidity that the loop left.
                datas.Add(new TempHumiDatasJson(uptime, temperature, humidity));
                Common.sendMessage(session, devTypeDict, devCode, cell, pci, rsrp, snr, alarms, datas, devInfo);

                // The reply body is two bytes: a response operation code that Common derives from
                // opeType and from whether deploy equals "433", followed by 0x94.
                byte[] body = new byte[] { Common.getRespOperType(opeType, deploy == "433"), 0x94 };
                Common.sendConfig(session, devCode, deptCode, deploy, body);
            }
        }


        /// <summary>
        /// Maps an alarm code to its name. States 0 to 2 are temperature names, 3 to 5 are humidity
        /// names, and anything else gives "TempHumiUnknown". Since zero states are filtered out and
        /// channel two adds 3, the callers here never pass 0 or 3.
        /// </summary>
        string getTempHumiAlarm(int state)
        {
            switch (state)
            {
                case 0:
                    return "TemperatureNormal";
                case 1:
                    return "TemperatureFail";
                case 2:
                    return "TemperatureError";
                case 3:
                    return "HumidityNormal";
                case 4:
                    return "HumidityFail";
                case 5:
                    return "HumidityError";
                default:
                    return "TempHumiUnknown";
            }
        }
    }
}
