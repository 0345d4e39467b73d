// Stand-in for the Yargis game's networking and its PlazSharp library: one process holds a listen server
// and its own client, and carries the messages between them and the mods, printing each one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using PlazSharp.Network.Helpers;
using PlazSharp.Network.Server;

namespace Yargis.Network
{
    public enum Command
    {
        CONNECTED = 1
    }

    public interface INetworkMod
    {
        bool PreprocessClientMessage(bool tcp, Command cmd, string[] msg);

        bool PreprocessServerMessage(IServerConnection client, bool tcp, Command cmd, string[] msg);

        void PostprocessClientMessage(bool tcp, Command cmd, string[] msg);

        void PostprocessServerMessage(IServerConnection client, bool tcp, Command cmd, string[] msg);
    }

    public class NetworkManager
    {
        public NetworkManager()
        {
            Client = new GameClient();
            Server = new GameServer();
        }

        public bool IsClient { get; set; }

        public bool IsServer { get; set; }

        public GameClient Client { get; private set; }

        public GameServer Server { get; private set; }

        /// <summary>
        /// Connects this machine's client to the server, as an admin or not, and tells the mods.
        /// </summary>
        public void Connect(bool admin)
        {
            IsClient = true;
            Client.IsAdmin = admin;
            Client.Connection = Server.Accept(IPHelper.GetOwnIP(), admin, Client);
            Client.Receive(NetPack.Pack2(Command.CONNECTED));
        }

        /// <summary>
        /// Offers a message to each mod until one handles it.
        /// </summary>
        internal static void Offer(string route, byte[] packet, Func<INetworkMod, Command, string[], bool> handle)
        {
            var msg = NetPack.Unpack(packet);
            Console.WriteLine(route + ": " + string.Join(" ", msg));
            var cmd = (Command)Enum.Parse(typeof(Command), msg[0]);
            foreach (var mod in Global.Game.Mods.OfType<INetworkMod>().ToArray())
            {
                if (handle(mod, cmd, msg)) return;
            }
        }
    }

    public class GameClient
    {
        public bool IsAdmin { get; set; }

        public IServerConnection Connection { get; set; }

        public void SendToServer(params object[] values)
        {
            Global.Network.Server.Receive(Connection, NetPack.Pack2(values));
        }

        public void Receive(byte[] packet)
        {
            NetworkManager.Offer("to client", packet, (mod, cmd, msg) => mod.PreprocessClientMessage(true, cmd, msg));
        }
    }

    public class GameServer
    {
        public GameServer()
        {
            TCPServ = new TCPServer();
        }

        public TCPServer TCPServ { get; private set; }

        /// <summary>
        /// Opens a connection from that address; client is the end that gets what is sent on it, or null.
        /// </summary>
        public IServerConnection Accept(IPAddress ip, bool admin, GameClient client)
        {
            var connection = new ServerConnection(ip, admin, client);
            TCPServ.Connections.Add(connection);
            return connection;
        }

        public bool IsConnectionAdmin(IServerConnection connection)
        {
            return ((ServerConnection)connection).IsAdmin;
        }

        public void Broadcast(params object[] values)
        {
            var packet = NetPack.Pack2(values);
            foreach (var connection in TCPServ.Connections.ToArray()) connection.SendData(packet, true);
        }

        public void Receive(IServerConnection from, byte[] packet)
        {
            NetworkManager.Offer("to server from " + from.IP, packet, (mod, cmd, msg) => mod.PreprocessServerMessage(from, true, cmd, msg));
        }
    }

    public class ServerConnection : IServerConnection
    {
        private readonly GameClient client;

        public ServerConnection(IPAddress ip, bool admin, GameClient client)
        {
            IP = ip;
            IsAdmin = admin;
            this.client = client;
        }

        public IPAddress IP { get; private set; }

        public bool IsAdmin { get; private set; }

        public void SendData(byte[] packet, bool tcp)
        {
            if (client != null) client.Receive(packet);
            else Console.WriteLine("to " + IP + ": " + string.Join(" ", NetPack.Unpack(packet)));
        }
    }
}

namespace PlazSharp.Network.Server
{
    public interface IServerConnection
    {
        IPAddress IP { get; }

        void SendData(byte[] packet, bool tcp);
    }

    public class TCPServer
    {
        public TCPServer()
        {
            Connections = new List<IServerConnection>();
        }

        public List<IServerConnection> Connections { get; private set; }

        public int GetClientCount()
        {
            return Connections.Count;
        }
    }
}

namespace PlazSharp.Network.Helpers
{
    public static class NetPack
    {
        private const char Separator = '\u001f';

        /// <summary>
        /// Packs the values of a message, the command first, in the invariant culture.
        /// </summary>
        public static byte[] Pack2(params object[] values)
        {
            return Encoding.UTF8.GetBytes(string.Join(Separator.ToString(), values.Select((value) => Convert.ToString(value, CultureInfo.InvariantCulture))));
        }

        public static string[] Unpack(byte[] packet)
        {
            return Encoding.UTF8.GetString(packet).Split(Separator);
        }
    }

    public static class IPHelper
    {
        /// <summary>
        /// This machine's loopback address.
        /// </summary>
        public static IPAddress GetOwnIP()
        {
            return IPAddress.Loopback;
        }
    }
}
