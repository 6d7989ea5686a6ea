using SuperSocket.SocketBase;

namespace SensorHub.Servers
{
    public class RaldezaSession : AppSession<RaldezaSession>
    {
        /// <summary>
        /// The address of the hub or device that sends the frames.
        /// </summary>
        public string HubAddr => RemoteEndPoint.ToString();
    }
}
