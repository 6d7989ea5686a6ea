// Stand-in for SuperSocket's server, which no package registry serves: a TCP server that reads
// command lines and runs the matching command, with only the members that this hub calls.
using SuperSocket.SocketBase.Command;
using SuperSocket.SocketBase.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SuperSocket.SocketBase
{
    public class AppServer<TAppSession> where TAppSession : AppSession<TAppSession>, new()
    {
        TcpListener listener;
        Dictionary<string, CommandBase<TAppSession, StringRequestInfo>> commands;

        /// <summary>
        /// Returns nothing in this stub, whereas SuperSocket's Setup returns a bool that tells
        /// whether setup succeeded.
        /// </summary>
        public void Setup(int port)
        {
            listener = TcpListener.Create(port);
            commands = typeof(TAppSession).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(CommandBase<TAppSession, StringRequestInfo>).IsAssignableFrom(t))
                .ToDictionary(t => t.Name, t => (CommandBase<TAppSession, StringRequestInfo>)Activator.CreateInstance(t));
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
        }

        async Task Serve(TcpClient client)
        {
            TAppSession session = new TAppSession { Client = client, RemoteEndPoint = client.Client.RemoteEndPoint };
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            {
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    string[] parts = line.Split(' ', 2);
                    string body = parts.Length > 1 ? parts[1] : "";
                    StringRequestInfo request = new StringRequestInfo(parts[0], body, body.Split(' '));
                    try
                    {
                        if (commands.TryGetValue(request.Key, out CommandBase<TAppSession, StringRequestInfo> command))
                            command.ExecuteCommand(session, request);
                        else
                            session.Logger.Info("Unknown command: " + request.Key);
                    }
                    catch (Exception e)
                    {
                        session.Logger.Info(e.ToString());
                    }
                }
            }
        }
    }

    public abstract class AppSession<TAppSession> where TAppSession : AppSession<TAppSession>, new()
    {
        internal TcpClient Client;

        public string SessionID { get; } = Guid.NewGuid().ToString();

        public EndPoint RemoteEndPoint { get; internal set; }

        public Log Logger { get; } = new Log();

        public void Send(string message)
        {
            if (Client.Connected)
                Client.GetStream().Write(Encoding.UTF8.GetBytes(message));
        }

        public void Close()
        {
            Client.Close();
        }
    }

    public class Log
    {
        /// <summary>
        /// Prints to the console in this stub, whereas a SuperSocket session's Logger writes
        /// through its logging framework; the tests rely on this console output.
        /// </summary>
        public void Info(string message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace SuperSocket.SocketBase.Command
{
    public abstract class CommandBase<TAppSession, TRequestInfo>
    {
        public abstract void ExecuteCommand(TAppSession session, TRequestInfo requestInfo);
    }
}

namespace SuperSocket.SocketBase.Protocol
{
    public class StringRequestInfo
    {
        public string Key { get; }
        public string Body { get; }
        public string[] Parameters { get; }

        public StringRequestInfo(string key, string body, string[] parameters)
        {
            Key = key;
            Body = body;
            Parameters = parameters;
        }
    }
}
