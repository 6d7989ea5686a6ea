/*
 * xUnit tests that start the hub's server on a free loopback port and send it one TempHumi frame
 * line per test over TCP. They check the reply the device gets, along with the JSON and text the
 * hub logs. The constructor redirects the console into a StringWriter, so everything the stub
 * logger prints can be asserted on. xUnit builds a new instance for each test, so every test gets
 * its own server, which Dispose stops.
 */
using SensorHub.Servers;
using SensorHub.Servers.Commands.RALDEZACommands;
using SensorHub.TempHumi;
using SuperSocket.SocketBase;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SensorHub.Tests
{
    public class HubTests : IDisposable
    {
        /// <summary>
        /// A SystemDateTag of 3 bytes, 1A 0C 0D; CollectDate reads them as 26, 12 and 13, giving
        /// "2026-12-13".
        /// </summary>
        const string Date = "1000005100031A0C0D";
        /// <summary>
        /// Two 14-byte upload tags with biz types 08 and 11, each with collect time 10:00:00 and
        /// interval 5. They are followed by cell 0x58 = 88, PCI 0x65 = 101, RSRP 0xFC4A, which as a
        /// short is -950 and divided by 10 gives -95, and SNR 0x78 = 120, which gives 12.
        /// </summary>
        const string WorkedExample = "1000005100031A0C0D60000020000E080A000000050000BC410000C04160000020000E110A0000000500005C4200006042"
            + "600002000001586000040000020065600004010002FC4A6000040200020078";
        readonly StringWriter log = new StringWriter();
        readonly AppServer<RaldezaSession> server = new AppServer<RaldezaSession>();
        readonly int port;

        public HubTests()
        {
            Console.SetOut(log);
            // Binding to port 0 lets the system pick a free port, which is read back and then
            // released for the server.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server.Setup(port);
            server.Start();
        }

        public void Dispose() => server.Stop();

        /// <summary>Sends one frame line and returns all that the device gets until the hub closes the connection.</summary>
        string Send(string pdu, string tagData, string deploy = "NB")
        {
            using TcpClient client = new TcpClient("localhost", port);
            NetworkStream stream = client.GetStream();
            // The stub takes "TempHumi" as the command key and the rest of the line as a body
            // split on spaces.
            stream.Write(Encoding.UTF8.GetBytes($"TempHumi 01 01 0064 DEV001 0001 TH {pdu} NB {tagData} {deploy}\r\n"));
            // Closing the send side ends the server's ReadLineAsync loop, so Serve disposes the
            // client and ReadToEnd can return.
            client.Client.Shutdown(SocketShutdown.Send);
            return new StreamReader(stream).ReadToEnd();
        }

        [Theory]
        [InlineData("NB", "0694")]
        [InlineData("433", "8694")]
        public void WorkedExampleGivesDataMessageAndConfigReply(string deploy, string config)
        {
            // PDU 05 is TrapRequest, answered with 0x06; the 433 deploy adds bit 0x80, giving 86.
            Assert.Equal($"DEV001 0001 {deploy} {config}\r\n", Send("05", WorkedExample, deploy));
            Assert.Contains("{\"devType\":\"TempHumi\",\"devCode\":\"DEV001\",\"mType\":\"Data\",\"cell\":88,\"pci\":101,\"rsrp\":-95,\"snr\":12,\"alarms\":[],"
                + "\"datas\":[{\"uptime\":\"20261213100500\",\"temperature\":24.0,\"humidity\":56.0}],\"devInfo\":[]}" + Environment.NewLine, log.ToString());
        }

        [Fact]
        public void SensorFaultsBecomeAlarms()
        {
            // Three sensor-exception tags with states 02, 01 and 00, for which only two alarm
            // names are expected, in frame order.
            Send("05", Date + "10000100000102" + "10000101000101" + "10000100000100");
            Assert.Contains("\"alarms\":[\"TemperatureError\",\"HumidityFail\"]", log.ToString());
        }

        [Fact]
        public void StartupReportFillsDevInfo()
        {
            // Length 0x23 = 35 bytes, matching the 15 IMEI and 20 ICCID ASCII bytes that
            // SensorStartupTag reads.
            Send("05", "100001500023" + Convert.ToHexString(Encoding.ASCII.GetBytes("86000000000000189860000000000000002")));
            Assert.Contains("\"devInfo\":[\"860000000000001\",\"89860000000000000002\"]", log.ToString());
            Assert.Contains("DEV001 IMEI:860000000000001 ICCID:89860000000000000002", log.ToString());
        }

        [Fact]
        public void FrameWithoutReadingsGivesOneEmptyDataEntry()
        {
            // A frame with only a date tag still gets the config reply, and datas holds one entry
            // with an empty uptime.
            Assert.Equal("DEV001 0001 NB 0694\r\n", Send("05", Date));
            Assert.Contains("\"datas\":[{\"uptime\":\"\"}]", log.ToString());
        }

        [Fact]
        public void SetResponseIsOnlyAcknowledged()
        {
            // PDU 04 is SetResponse: the device gets no reply, and only the SetResponse message is
            // logged.
            Assert.Equal("", Send("04", WorkedExample));
            Assert.Contains("{\"devType\":\"TempHumi\",\"devCode\":\"DEV001\",\"mType\":\"SetResponse\"}", log.ToString());
            Assert.DoesNotContain("\"mType\":\"Data\"", log.ToString());
        }

        [Fact]
        public void DashDeployGetsHttpOkAndIsClosed()
        {
            // Deploy "-" gets an HTTP 200 text, and the connection is closed. The wait then checks
            // for a full second that no Data message appears.
            Assert.Equal("HTTP/1.1 200 OK\r\n\r\n\r\n", Send("05", WorkedExample, "-"));
            Assert.False(SpinWait.SpinUntil(() => { lock (Console.Out) return log.ToString().Contains("\"mType\":\"Data\""); }, 1000));
        }

        [Fact]
        public void HandlersClaimOnlyTheirBizType()
        {
            // BizType reads the first byte as hex, so "08" is 8 and "11" is 17. The CellTag is not
            // an UploadTag and must be refused by both handlers.
            Tag temp = new UploadTag { Value = "08" }, humi = new UploadTag { Value = "11" }, cell = new CellTag { Value = "08" };
            Assert.True(new TempTagHandler().isThisTag(temp));
            Assert.False(new TempTagHandler().isThisTag(humi) || new TempTagHandler().isThisTag(cell));
            Assert.True(new HumiTagHandler().isThisTag(humi));
            Assert.False(new HumiTagHandler().isThisTag(temp) || new HumiTagHandler().isThisTag(cell));
        }

        [Theory]
        [InlineData("08", "temperature")]
        [InlineData("11", "humidity")]
        public void ShortReadingsGiveFewerValues(string bizType, string quantity)
        {
            // The upload tag declares 14 bytes but carries 12, so getTags keeps the short value
            // and DataValue gets 6 of the 8 reading bytes. Only one value is expected.
            Assert.Equal("DEV001 0001 NB 0694\r\n", Send("05", Date + "60000020000E" + bizType + "0A000000050000BC410000"));
            Assert.Contains($"{{\"uptime\":\"20261213100000\",\"{quantity}\":23.5}}", log.ToString());
        }

        [Fact]
        public void UnknownBizTypeOidAndPduAreLoggedAndTheFrameAnswered()
        {
            // "ZZ" does not parse, so the operation is Unknown and the reply code is 00. The
            // unknown OID is skipped, and the upload tag with biz type 09 is logged as unknown,
            // while the cell tag that follows is still used.
            Assert.Equal("DEV001 0001 NB 0094\r\n", Send("ZZ", "12345678000101" + "60000020000E090A000000050000BC410000C041" + "60000200000158"));
            Assert.Contains("未知业务类型！", log.ToString());
            Assert.Contains("未知标签：oid：12345678", log.ToString());
            Assert.Contains("操作类型:Unknown", log.ToString());
            Assert.Contains("\"cell\":88", log.ToString());
        }
    }
}
