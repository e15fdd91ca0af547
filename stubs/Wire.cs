// Stand-in for Photon's game server (Photon Realtime/PUN cloud): a relay on loopback TCP, and the framing and
// value encoding that it and the stand-in PUN client share. Rooms with MaxPlayers, actor numbers from 1,
// master = lowest actor left, routing by target, buffered events replayed in order to newcomers,
// entered/left notices, a leaver's own buffered events dropped while room objects' stay.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace StandIn
{
    // Frames: int32 length, then a kind byte and its fields.
    public static class Wire
    {
        // client -> relay
        public const byte JoinRandom = 1, Create = 2, Event = 3;
        // relay -> client
        public const byte Joined = 10, JoinFailed = 11, Entered = 12, Left = 13, Delivered = 14;

        public static byte[] Frame(byte kind, Action<BinaryWriter> body = null)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0);
            w.Write(kind);
            body?.Invoke(w);
            w.Seek(0, SeekOrigin.Begin);
            w.Write((int)ms.Length - 4);
            return ms.ToArray();
        }

        public static byte[] Read(Stream s)
        {
            var len = new byte[4];
            s.ReadExactly(len);
            var data = new byte[BitConverter.ToInt32(len)];
            s.ReadExactly(data);
            return data;
        }

        // The values that PUN serializes for RPCs and InstantiationData here.
        public static void Write(BinaryWriter w, object v)
        {
            switch (v)
            {
                case null: w.Write((byte)0); break;
                case int i: w.Write((byte)1); w.Write(i); break;
                case float f: w.Write((byte)2); w.Write(f); break;
                case bool b: w.Write((byte)3); w.Write(b); break;
                case string s: w.Write((byte)4); w.Write(s); break;
                case int[] a: w.Write((byte)5); w.Write(a.Length); foreach (var x in a) w.Write(x); break;
                case float[] a: w.Write((byte)6); w.Write(a.Length); foreach (var x in a) w.Write(x); break;
                case Vector3 p: w.Write((byte)7); w.Write(p.x); w.Write(p.y); w.Write(p.z); break;
                case object[] a: w.Write((byte)8); w.Write(a.Length); foreach (var x in a) Write(w, x); break;
                // Only the types above can be sent. PUN also serializes others, such as byte,
                // double, Vector2 and Quaternion, which throw here.
                default: throw new ArgumentException("cannot serialize " + v.GetType().Name);
            }
        }

        public static object ReadValue(BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 0: return null;
                case 1: return r.ReadInt32();
                case 2: return r.ReadSingle();
                case 3: return r.ReadBoolean();
                case 4: return r.ReadString();
                case 5: return Enumerable.Range(0, r.ReadInt32()).Select(_ => r.ReadInt32()).ToArray();
                case 6: return Enumerable.Range(0, r.ReadInt32()).Select(_ => r.ReadSingle()).ToArray();
                case 7: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                default: return Enumerable.Range(0, r.ReadInt32()).Select(_ => ReadValue(r)).ToArray();
            }
        }
    }

    public sealed class Relay
    {
        readonly TcpListener listener;
        readonly object gate = new object();
        readonly List<Room> rooms = new List<Room>();

        class Room
        {
            public int maxPlayers, nextActor = 1;
            public readonly List<Peer> peers = new List<Peer>();
            public readonly List<(int sender, bool global, byte[] frame)> buffer = new List<(int, bool, byte[])>();
            public int Master => peers.Min(p => p.actor);
        }

        class Peer
        {
            public TcpClient tcp;
            public Room room;
            public int actor;
            public void Send(byte[] frame)
            {
                try { lock (this) tcp.GetStream().Write(frame); }
                catch (Exception) { tcp.Close(); }
            }
        }

        public Relay(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start() => new Thread(Accept) { IsBackground = true }.Start();

        public void Stop() => listener.Stop();

        void Accept()
        {
            try
            {
                while (true)
                {
                    var peer = new Peer { tcp = listener.AcceptTcpClient() };
                    new Thread(() => Serve(peer)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(Peer peer)
        {
            try
            {
                var stream = peer.tcp.GetStream();
                while (true)
                {
                    var data = Wire.Read(stream);
                    lock (gate) Handle(peer, new BinaryReader(new MemoryStream(data)));
                }
            }
            catch (Exception) { }
            lock (gate) Leave(peer);
            peer.tcp.Close();
        }

        void Handle(Peer peer, BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case Wire.JoinRandom:
                    // A room made with MaxPlayers 0 never counts as open, because the peer count
                    // is never below 0. Photon instead treats MaxPlayers 0 as no limit.
                    var open = rooms.FirstOrDefault(x => x.peers.Count < x.maxPlayers);
                    if (open == null) peer.Send(Wire.Frame(Wire.JoinFailed, w => { w.Write((short)32760); w.Write("No match found"); }));
                    else Join(peer, open);
                    break;
                case Wire.Create:
                    var room = new Room { maxPlayers = r.ReadInt32() };
                    rooms.Add(room);
                    Join(peer, room);
                    break;
                case Wire.Event:
                    if (peer.room == null) return;
                    bool toOne = r.ReadBoolean();
                    int target = r.ReadInt32();
                    bool buffered = r.ReadBoolean(), global = r.ReadBoolean();
                    var payload = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
                    var frame = Wire.Frame(Wire.Delivered, w => { w.Write(peer.actor); w.Write(payload); });
                    if (buffered) peer.room.buffer.Add((peer.actor, global, frame));
                    foreach (var p in peer.room.peers.Where(p => p != peer && (!toOne || p.actor == target))) p.Send(frame);
                    break;
            }
        }

        void Join(Peer peer, Room room)
        {
            peer.room = room;
            peer.actor = room.nextActor++;
            room.peers.Add(peer);
            peer.Send(Wire.Frame(Wire.Joined, w =>
            {
                w.Write(peer.actor);
                w.Write(room.Master);
                Wire.Write(w, room.peers.Select(p => p.actor).ToArray());
            }));
            foreach (var b in room.buffer) peer.Send(b.frame);
            foreach (var p in room.peers.Where(p => p != peer)) p.Send(Wire.Frame(Wire.Entered, w => w.Write(peer.actor)));
        }

        void Leave(Peer peer)
        {
            var room = peer.room;
            if (room == null || !room.peers.Remove(peer)) return;
            room.buffer.RemoveAll(b => b.sender == peer.actor && !b.global);
            if (room.peers.Count == 0) { rooms.Remove(room); return; }
            foreach (var p in room.peers) p.Send(Wire.Frame(Wire.Left, w => { w.Write(peer.actor); w.Write(room.Master); }));
        }
    }
}
