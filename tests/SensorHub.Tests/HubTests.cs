using SensorHub.Servers;
using SuperSocket.SocketBase;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace SensorHub.Tests
{
    public class HubTests : IDisposable
    {
        const string WorkedExample = "1000005100031A0C0D60000020000E080A000000050000BC410000C04160000020000E110A0000000500005C4200006042"
            + "600002000001586000040000020065600004010002FC4A6000040200020078";
        readonly StringWriter log = new StringWriter();
        readonly AppServer<RaldezaSession> server = new AppServer<RaldezaSession>();
        readonly int port;

        public HubTests()
        {
            Console.SetOut(log);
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
            stream.Write(Encoding.UTF8.GetBytes($"TempHumi 01 01 0064 DEV001 0001 TH {pdu} NB {tagData} {deploy}\r\n"));
            client.Client.Shutdown(SocketShutdown.Send);
            return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void WorkedExampleGivesDataMessageAndConfigReply()
        {
            Assert.Equal("DEV001 0001 NB 0694\r\n", Send("05", WorkedExample));
            Assert.Contains("{\"devType\":\"TempHumi\",\"devCode\":\"DEV001\",\"mType\":\"Data\",\"cell\":88,\"pci\":101,\"rsrp\":-95,\"snr\":12,\"alarms\":[],"
                + "\"datas\":[{\"uptime\":\"20261213100500\",\"temperature\":24.0,\"humidity\":56.0}],\"devInfo\":[]}" + Environment.NewLine, log.ToString());
        }
    }
}
