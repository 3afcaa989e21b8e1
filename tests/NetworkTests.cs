/*
 * Exercises networked races over loopback TCP against either the game server, started with
 * GameServer.Main on a background thread, or a TcpListener standing in as the server side. Peer
 * speaks the line format the game uses: each command is AES-encrypted with the shared Key and IV,
 * Base64-encoded and ended by a newline. A background thread on each Peer decrypts arriving lines
 * into a queue. Read drains that queue on the test thread while Until keeps the game loop running.
 * Join and Location assemble the raw command bytes, and the tests check how the game spawns,
 * moves, powers up and removes tanks from those commands.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetworkTests : EngineTest
{
    /// <summary>
    /// Key and IV are each the UTF-8 bytes of a 16-character string, which gives the 16-byte key
    /// and 16-byte IV that AES-128 requires. Every line in both directions uses the same pair.
    /// </summary>
    private static readonly byte[] Key = Encoding.UTF8.GetBytes("YOUR_CRYPT_KEY16");
    private static readonly byte[] IV = Encoding.UTF8.GetBytes("YOUR_INIT_VECTOR");

    /// <summary>A second client, or the server's side of the game's connection, speaking the AES lines.</summary>
    private sealed class Peer : IDisposable
    {
        private readonly TcpClient _tcp;
        /// <summary>
        /// The reader thread fills this queue and Read empties it on the test thread;
        /// BlockingCollection makes that handoff between threads safe.
        /// </summary>
        private readonly BlockingCollection<byte[]> _received = new BlockingCollection<byte[]>();

        public Peer(TcpClient tcp)
        {
            _tcp = tcp;
            // ASCII is enough here because every line on the wire is Base64 text.
            StreamReader reader = new StreamReader(tcp.GetStream(), Encoding.ASCII);
            // The thread ends when ReadLine returns null at end of stream, or when closing the
            // TcpClient in Dispose makes the read throw IOException. IsBackground keeps a blocked
            // reader from holding the test process open.
            new Thread(() =>
            {
                try
                {
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        byte[] encrypted = Convert.FromBase64String(line);
                        // Each line is decrypted on its own with a fresh decryptor from the same
                        // Key and IV, so no cipher state carries over between lines. Aes.Create
                        // defaults to CBC mode with PKCS7 padding.
                        using (Aes aes = Aes.Create())
                            _received.Add(aes.CreateDecryptor(Key, IV).TransformFinalBlock(encrypted, 0, encrypted.Length));
                    }
                }
                catch (IOException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Builds the exact wire form of one command: ciphertext, then Base64, then a trailing
        /// newline. It is public so a test can write a line in pieces or join two lines in one
        /// write.
        /// </summary>
        public static byte[] Line(params byte[] command)
        {
            using (Aes aes = Aes.Create())
                return Encoding.ASCII.GetBytes(Convert.ToBase64String(aes.CreateEncryptor(Key, IV).TransformFinalBlock(command, 0, command.Length)) + "\n");
        }

        /// <summary>
        /// Writes raw bytes with no framing, so a test can deliver a partial line or several lines
        /// together.
        /// </summary>
        public void Write(byte[] bytes) { _tcp.GetStream().Write(bytes, 0, bytes.Length); }
        public void Send(params byte[] command) { Write(Line(command)); }

        /// <summary>The next command with that first byte and, where given, that second byte; the game runs meanwhile.</summary>
        public byte[] Read(byte command, int second = -1)
        {
            byte[] found = null;
            Until(() =>
            {
                // A non-matching command is taken off the queue and dropped, so a later Read never
                // sees it. The loop stops at the first match, which leaves any later commands
                // queued.
                while (found == null && _received.TryTake(out byte[] read))
                    if (read[0] == command && (second < 0 || read[1] == second))
                        found = read;
                return found != null;
            });
            return found;
        }

        public void Dispose() { _tcp.Close(); }
    }

    private static int FreePort()
    {
        // Binding to port 0 makes the OS choose a free port. Stopping the listener releases that
        // port for the caller to reuse.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static int StartServer()
    {
        int port = FreePort();
        new Thread(() => GameServer.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
        // Probes up to 100 times, 50 ms apart (about 5 seconds), with a connection that is closed
        // at once. The first probe that succeeds shows the server is listening.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return port;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }
        throw new TimeoutException("no game server");
    }

    /// <summary>Registers and starts a second client; returns its room id bytes and player id.</summary>
    private static byte[] Join(Peer peer)
    {
        // Register command (first byte 2). The reply's bytes after the command byte form the
        // account, which the start command (first byte 3) sends back followed by 1, 66.
        peer.Send(2, 4, 85, 115, 101, 114, 4, 65, 99, 99, 50, 0, 0);
        byte[] account = peer.Read(2).Skip(1).ToArray();
        peer.Send(new byte[] { 3 }.Concat(account).Concat(new byte[] { 1, 66 }).ToArray());
        // In the first test, the bytes after the command byte put the room at indexes 0 to 7 and
        // the player id at index 8.
        return peer.Read(3).Skip(1).ToArray();
    }

    /// <summary>A location command of tank id with a 40-byte state at the given position (in tenths), using that power-up.</summary>
    private static byte[] Location(byte[] room, byte id, short x, short z, byte powerUp = 0)
    {
        // Payload layout: bytes 0-1 hold x and 4-5 hold z in tenths, bytes 2-3 hold a fixed 5,
        // byte 34 is set to 1, byte 38 holds the power-up, and byte 39 flags that any power-up is
        // present. For example, x = -20 and z = 300 place the tank at -2.0 and 30.0.
        byte[] payload = new byte[40];
        payload[38] = powerUp;
        payload[39] = powerUp > 0 ? (byte)1 : (byte)0;
        SocketConnect_Scr.shortToBytes(x).CopyTo(payload, 0);
        SocketConnect_Scr.shortToBytes(5).CopyTo(payload, 2);
        SocketConnect_Scr.shortToBytes(z).CopyTo(payload, 4);
        payload[34] = 1;
        // Header: command 1, the first 8 room bytes, the tank id, then 1, 66, and 0, 40 in front
        // of the 40-byte payload.
        return new byte[] { 1 }.Concat(room.Take(8)).Concat(new byte[] { id, 1, 66, 0, 40 }).Concat(payload).ToArray();
    }

    [Fact]
    public void OnlineRace_SpawnsOwnTankAndBots_ShowsAnotherClient_AndEnds()
    {
        RaceScene scene = Race(0, StartServer());
        scene.Socket.StartGame();
        // The player's own tank 11 plus bots 12, 13 and 14.
        Assert.True(Until(() => SocketConnect_Scr._tanksDict.Count == 4));
        Assert.True(Tank(11).GetPlayer());
        Assert.Equal(GameObject.Find("StartDot_1").transform.position, Tank(11).transform.position);
        foreach (byte bot in new byte[] { 12, 13, 14 })
            Assert.True(Tank(bot).GetComponent<Bot_Scr>().enabled && Tank(bot).GetMove());

        using (Peer other = new Peer(new TcpClient("127.0.0.1", scene.Socket.PORT)))
        {
            byte[] joined = Join(other);
            // The second client is given player id 22.
            Assert.Equal(22, joined[8]);
            // The game relays its own tank 11's state to the other client. Byte 3 is the low byte
            // of the payload length, 40.
            Assert.Equal(40, other.Read(1, 11)[3]);
            other.Send(Location(joined, 22, -20, 300));
            Assert.True(Until(() => SocketConnect_Scr._tanksDict.ContainsKey(22)));
            // The remote tank 22 takes the place of bot 12.
            Assert.False(SocketConnect_Scr._tanksDict.ContainsKey(12));
            Tank_Scr remote = Tank(22);
            // A tank driven from the network does not move on its own.
            Assert.False(remote.GetMove());
            // The same location is sent again on each try until tank 22 reaches z > 29, close to
            // the 30.0 that 300 tenths gives.
            Assert.True(Until(() =>
            {
                other.Send(Location(joined, 22, -20, 300));
                return remote.transform.position.z > 29;
            }, 20));
            Assert.InRange(remote.transform.position.x, -2.1f, -1.9f);
            other.Send(Location(joined, 22, -20, 300, (byte)TankMain_Scr.PowerUps.Shield));
            Assert.True(Until(() => remote.transform.FindChild("Shield").gameObject.activeSelf));

            // One step after EndGame removes every tank and leaves the client socket disconnected.
            scene.Socket.EndGame();
            EngineLoop.Step();
            Assert.Equal(0, Count("Tank"));
            Assert.False(Field<Socket>(scene.Socket, "_clientSocket").Connected);
        }

        // Starting a game against a port with no listener must not throw. A second EndGame on the
        // first scene then leaves its socket disposed.
        Race(0, FreePort()).Socket.StartGame();
        scene.Socket.EndGame();
        Assert.Throws<ObjectDisposedException>(() => Field<Socket>(scene.Socket, "_clientSocket").Available);
    }

    [Fact]
    public void Packets_PackTheStateInTenths_AndTheHelpersRoundTrip()
    {
        RaceScene scene = Race(1, StartServer());
        scene.Socket.StartGame();
        using (Peer other = new Peer(new TcpClient("127.0.0.1", scene.Socket.PORT)))
        {
            Assert.True(Until(() => SocketConnect_Scr._tanksDict.ContainsKey(11)));
            Join(other);
            Tank(11).transform.position = new Vector3(-6.04f, 0.5f, 12.36f);
            // This first state may have been sent before the position changed, so it is discarded.
            other.Read(1, 11);
            byte[] state = other.Read(1, 11);
            Assert.Equal(40, SocketConnect_Scr.bytesToShort(state.Skip(2).Take(2).ToArray()));
            SocketConnect_Scr.MasterObject read = scene.Socket.ByteArrayToObjectBytes(state, 4);
            // Positions are packed in tenths and rounded: -6.04 becomes -60, 0.5 becomes 5, and
            // 12.36 becomes 124.
            Assert.Equal(new short[] { -60, 5, 124 }, new[] { read.PositionX, read.PositionY, read.PositionZ });
            Assert.Equal(1, read.Type);
            scene.Socket.EndGame();
        }

        SocketConnect_Scr.MasterObject master = new SocketConnect_Scr.MasterObject { PositionZ = -321, IsShoot = true, PowerUpType = 3 };
        byte[] bytes = new byte[] { 9, 9 }.Concat(SocketConnect_Scr.ObjectToByteArray(master)).ToArray();
        // Serializing and reading back at offset 2 skips the two 9 bytes in front and must return
        // an equal object.
        Assert.Equal(master, SocketConnect_Scr.ByteArrayToObject1(bytes, 2));
        // Big-endian: the most significant byte comes first.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, SocketConnect_Scr.longToBytes(0x0102030405060708));
        Assert.Equal(-5L, SocketConnect_Scr.bytesToLong(SocketConnect_Scr.longToBytes(-5)));
        Assert.Equal(-70000, SocketConnect_Scr.bytesToInt(SocketConnect_Scr.intToBytes(-70000)));
        Assert.Equal((short)-1234, SocketConnect_Scr.bytesToShort(SocketConnect_Scr.shortToBytes(-1234)));

        Race().Socket.StartGameOffline();
        // Location's first 12 bytes (command, 8 room bytes, id, 1, 66) are dropped and replaced by
        // 1, 22. The result is command, id, the 0, 40 length, then the payload at index 4, the
        // same layout the game's own state commands use.
        byte[] relayed = new byte[] { 1, 22 }.Concat(Location(new byte[8], 22, -20, 300).Skip(12)).ToArray();
        Call(scene.Socket, "GetBytes", (byte)1, relayed);
        // GetBytes only stores the state; it is applied to tank 22 on the next engine step.
        Assert.Equal(0, scene.Socket.Receiving(22).PositionZ);
        EngineLoop.Step();
        Assert.Equal(300, scene.Socket.Receiving(22).PositionZ);
    }

    [Fact]
    public void Receive_JoinsALineSplitOverTwoReads_AndSplitsTwoLinesInOneRead()
    {
        // The listener plays the server, so the tests control every byte the game receives.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        RaceScene scene = Race(0, ((IPEndPoint)listener.LocalEndpoint).Port);
        scene.Socket.StartGame();
        using (Peer server = new Peer(listener.AcceptTcpClient()))
        {
            server.Read(2);
            byte[] registered = Peer.Line(2, 0, 0, 0, 0, 0, 0, 0, 77);
            // The line is split after 10 bytes, with a 200 ms gap, so the game must buffer the
            // first part until the newline arrives.
            server.Write(registered.Take(10).ToArray());
            Thread.Sleep(200);
            server.Write(registered.Skip(10).ToArray());
            byte[] start = server.Read(3);
            // The start command echoes the account from the registration reply.
            Assert.Equal(new byte[] { 3, 0, 0, 0, 0, 0, 0, 0, 77 }, start.Take(9).ToArray());

            // Two complete lines arrive in one write, and the game must handle both. Tanks 22 and
            // 23 must then both exist, and tank 23 must have its Bot_Scr enabled.
            server.Write(Peer.Line(3, 0, 0, 0, 0, 0, 0, 0, 5, 22).Concat(Peer.Line(1, 23)).ToArray());
            Assert.True(Until(() => SocketConnect_Scr._tanksDict.ContainsKey(22) && SocketConnect_Scr._tanksDict.ContainsKey(23)));
            Assert.True(Tank(23).GetComponent<Bot_Scr>().enabled);
            scene.Socket.EndGame();
        }
        listener.Stop();
    }
}
