// Stand-in for the game's server, which can't be had here: a plain relay that speaks the protocol
// that SocketConnect_Scr implies, on 127.0.0.1 only. Every message is one line: the base64 of the
// AES-CBC/PKCS7 encryption of the command's bytes, then '\n'; the first byte is the command.
//   2 register -> [2][account id, 8 bytes big-endian]
//   3 start    -> [3][room id, 8][player id = 11 x slot]; the room's first client is asked to drive a
//                 bot in each free slot with [1][10 x its slot + free slot]
//   1 location -> relayed to the room's other clients as [1][tank id][payload length, 2][payload],
//                 except the bot ids of slots that a player has taken since
// Usage: dotnet run --project stubs/GameServer -- PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public static class GameServer
{
    // The key and IV that the client is built with.
    private static readonly byte[] Key = Encoding.UTF8.GetBytes("YOUR_CRYPT_KEY16");
    private static readonly byte[] IV = Encoding.UTF8.GetBytes("YOUR_INIT_VECTOR");
    private const int SLOTS = 4;

    private static readonly object Lock = new object();
    private static readonly List<Room> Rooms = new List<Room>();
    private static long _lastAccountId, _lastRoomId;

    private class Room
    {
        public long Id;
        public readonly Client[] Seats = new Client[SLOTS + 1];
        public readonly HashSet<byte> Silenced = new HashSet<byte>();
    }

    private class Client
    {
        public TcpClient Tcp;
        public Room Room;
        public int Slot;
    }

    public static void Main(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 8090);
        listener.Start();
        Console.WriteLine("Game server listening on " + listener.LocalEndpoint);
        while (true)
        {
            Client client = new Client { Tcp = listener.AcceptTcpClient() };
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private static void Serve(Client client)
    {
        try
        {
            StreamReader reader = new StreamReader(client.Tcp.GetStream(), Encoding.ASCII);
            string line;
            while ((line = reader.ReadLine()) != null)
                if (line.Length > 0)
                    Handle(client, Decrypt(line));
        }
        catch (Exception e) when (e is IOException || e is CryptographicException || e is FormatException)
        {
            Console.WriteLine("Client dropped: " + e.Message);
        }
        lock (Lock)
        {
            if (client.Room != null)
                client.Room.Seats[client.Slot] = null;
        }
        client.Tcp.Close();
    }

    private static void Handle(Client client, byte[] command)
    {
        lock (Lock)
        {
            if (command[0] == 2)
            {
                Send(client, Concat(new byte[] { 2 }, LongToBytes(++_lastAccountId)));
            }
            else if (command[0] == 3 && client.Room == null)
            {
                Seat(client);
            }
            else if (command[0] == 1 && client.Room != null)
            {
                // [1][room 8][tank id][device id length][device id][payload length 2][payload]
                byte tankId = command[9];
                int at = 11 + command[10];
                int length = (command[at] << 8) | command[at + 1];
                if (client.Room.Silenced.Contains(tankId))
                    return;
                byte[] relay = Concat(new byte[] { 1, tankId }, command.Skip(at).Take(2 + length).ToArray());
                foreach (Client other in client.Room.Seats)
                    if (other != null && other != client)
                        Send(other, relay);
            }
        }
    }

    private static void Seat(Client client)
    {
        Room room = Rooms.FirstOrDefault(r => r.Seats.Skip(1).Any(s => s == null));
        bool first = room == null || room.Seats.All(s => s == null);
        if (room == null)
            Rooms.Add(room = new Room { Id = ++_lastRoomId });
        client.Room = room;
        client.Slot = Array.FindIndex(room.Seats, 1, s => s == null);
        room.Seats[client.Slot] = client;
        for (int driver = 1; driver <= SLOTS; driver++)
            if (driver != client.Slot)
                room.Silenced.Add((byte)(10 * driver + client.Slot));
        byte playerId = (byte)(11 * client.Slot);
        Console.WriteLine("Room {0}: player {1}", room.Id, playerId);
        Send(client, Concat(new byte[] { 3 }, LongToBytes(room.Id), new[] { playerId }));
        if (!first)
            return;
        for (int slot = 1; slot <= SLOTS; slot++)
        {
            if (room.Seats[slot] != null)
                continue;
            byte botId = (byte)(10 * client.Slot + slot);
            room.Silenced.Remove(botId);
            Send(client, new byte[] { 1, botId });
        }
    }

    private static void Send(Client client, byte[] command)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] encrypted = aes.CreateEncryptor(Key, IV).TransformFinalBlock(command, 0, command.Length);
            byte[] line = Encoding.ASCII.GetBytes(Convert.ToBase64String(encrypted) + "\n");
            try
            {
                client.Tcp.GetStream().Write(line, 0, line.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Console.WriteLine("Send failed: " + e.Message);
            }
        }
    }

    private static byte[] Decrypt(string line)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] encrypted = Convert.FromBase64String(line);
            return aes.CreateDecryptor(Key, IV).TransformFinalBlock(encrypted, 0, encrypted.Length);
        }
    }

    private static byte[] LongToBytes(long value)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return bytes;
    }

    private static byte[] Concat(params byte[][] parts)
    {
        return parts.SelectMany(p => p).ToArray();
    }
}
