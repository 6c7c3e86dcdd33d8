// Stand-in for the Photon cloud: a relay holding rooms and passing RPCs, one JSON object per line over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Stubs
{
    // Requests (client -> relay) carry "id"; the relay answers {"op":"reply","id":..,"ok":..}.
    //   {"op":"create","id":1,"nick":"Bo","room":"","max":2,"props":{"level":3},"lobby":["level"]}
    //   {"op":"join","id":2,"nick":"Bo","room":"r1"}    {"op":"random","id":3,"nick":"Bo","props":{"level":3},"max":0}
    //   {"op":"leave","id":4}                              {"op":"rpc","id":5,"view":1,"method":"m","args":["a"]}
    // A successful join's reply: {"op":"reply","id":..,"ok":true,"room":"r1","actor":2,"players":[{"actor":1,"nick":"Bo"},..]};
    // a failure: {"op":"reply","id":..,"ok":false,"code":32758,"msg":"..."}.
    // Events (relay -> the others in the room) carry "seq" and the client answers {"op":"got","seq":..} once it has queued them:
    //   {"op":"enter","seq":7,"actor":2,"nick":"Al"}  {"op":"left","seq":8,"actor":2}  {"op":"rpc","seq":9,"view":1,"method":"m","args":[..]}
    // A request's reply is sent only after every event it caused has been received, so a client that has its reply knows the others have the news.
    sealed class Relay : IDisposable
    {
        public readonly int Port;
        readonly TcpListener listener;
        readonly List<Room> rooms = new List<Room>();
        readonly List<Conn> conns = new List<Conn>();
        int roomCounter;

        sealed class Room
        {
            public string Name;
            public int Max, NextActor = 1;
            public Dictionary<string, JsonNode> Lobby = new Dictionary<string, JsonNode>();
            public List<Conn> Members = new List<Conn>();
        }

        sealed class Conn
        {
            public TcpClient Tcp;
            public StreamWriter Writer;
            public Room Room;
            public int Actor, Seq;
            public bool Closed;
            public string Nick = "";
            public readonly Dictionary<int, Action> Pending = new Dictionary<int, Action>();

            public void Send(JsonObject msg)
            {
                lock (Writer) try { Writer.WriteLine(msg.ToJsonString()); } catch (Exception) { }
            }
        }

        public Relay(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (conns) foreach (var c in conns.ToArray()) c.Tcp.Close();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); } catch (Exception) { return; }
                var c = new Conn { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
                lock (conns) conns.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        void Serve(Conn c)
        {
            try
            {
                var reader = new StreamReader(c.Tcp.GetStream(), Encoding.UTF8);
                for (string line; (line = reader.ReadLine()) != null;)
                    if (line.Length > 0) Handle(c, JsonNode.Parse(line).AsObject());
            }
            catch (Exception) { }
            c.Tcp.Close();
            lock (conns) conns.Remove(c);
            // A dropped socket takes its player out of the room at once and tells the others;
            // Photon notices a silent client only after its disconnect timeout.
            lock (rooms) Leave(c, null);
            Action[] pending;
            lock (c.Pending) { c.Closed = true; pending = c.Pending.Values.ToArray(); c.Pending.Clear(); }
            foreach (var done in pending) done();   // nothing more will arrive from it
        }

        void Handle(Conn c, JsonObject m)
        {
            string op = (string)m["op"];
            if (op == "got")
            {
                Action done;
                lock (c.Pending) { c.Pending.Remove((int)m["seq"], out done); }
                done?.Invoke();
                return;
            }
            var reply = new JsonObject { ["op"] = "reply", ["id"] = (int)m["id"], ["ok"] = true };
            var events = new List<(Conn to, JsonObject msg)>();
            lock (rooms)
            {
                string error = null;
                int code = 0;
                if (op == "rpc")
                {
                    if (c.Room != null)
                        foreach (var o in c.Room.Members.Where(o => o != c))
                            events.Add((o, new JsonObject { ["op"] = "rpc", ["view"] = m["view"]?.DeepClone(), ["method"] = (string)m["method"], ["args"] = m["args"]?.DeepClone() }));
                }
                else if (op == "leave") Leave(c, events);
                else if (c.Room != null) { code = -3; error = "Already in a room"; }
                else
                {
                    Room room = null;
                    if (op == "create")
                    {
                        string name = (string)m["room"];
                        if (string.IsNullOrEmpty(name))
                            do name = "room" + (++roomCounter); while (rooms.Any(r => r.Name == name));
                        if (rooms.Any(r => r.Name == name)) { code = 32766; error = "A game with the specified id already exist."; }
                        else
                        {
                            room = new Room { Name = name, Max = (int?)m["max"] ?? 0 };
                            // Only the props named in lobby are kept, and only for matching;
                            // Photon keeps every custom room property and shares it with the
                            // players in the room.
                            var props = m["props"] as JsonObject ?? new JsonObject();
                            foreach (var key in (m["lobby"] as JsonArray ?? new JsonArray()).Select(k => (string)k))
                                if (props.ContainsKey(key)) room.Lobby[key] = props[key]?.DeepClone();
                            rooms.Add(room);
                        }
                    }
                    else if (op == "join")
                    {
                        room = rooms.FirstOrDefault(r => r.Name == (string)m["room"]);
                        if (room == null) { code = 32758; error = "Game does not exist"; }
                        else if (Full(room)) { room = null; code = 32765; error = "Game full"; }
                    }
                    else if (op == "random")
                    {
                        var expected = m["props"] as JsonObject ?? new JsonObject();
                        int max = (int?)m["max"] ?? 0;
                        // Every room with space and the right max is a candidate, oldest first;
                        // rooms here have no open or visible flag for matchmaking to skip, unlike
                        // Photon's.
                        room = rooms.FirstOrDefault(r => !Full(r) && (max == 0 || r.Max == max)
                            && expected.All(e => r.Lobby.TryGetValue(e.Key, out var v) && JsonNode.DeepEquals(v, e.Value)));
                        if (room == null) { code = 32760; error = "No match found"; }
                    }
                    else { code = -2; error = "Unknown operation " + op; }
                    if (room != null)
                    {
                        c.Nick = (string)m["nick"] ?? "";
                        c.Actor = room.NextActor++;
                        c.Room = room;
                        foreach (var o in room.Members)
                            events.Add((o, new JsonObject { ["op"] = "enter", ["actor"] = c.Actor, ["nick"] = c.Nick }));
                        room.Members.Add(c);
                        reply["room"] = room.Name;
                        reply["actor"] = c.Actor;
                        // Players carry only actor and nick; there is no master client, which
                        // Photon assigns and hands on when that player leaves.
                        reply["players"] = new JsonArray(room.Members.Select(p => (JsonNode)new JsonObject { ["actor"] = p.Actor, ["nick"] = p.Nick }).ToArray());
                    }
                }
                if (error != null) { reply["ok"] = false; reply["code"] = code; reply["msg"] = error; }
            }
            // Send the events, then the reply once every event is acknowledged.
            int left = events.Count + 1;
            // Photon sends an operation's response without waiting for the other clients to
            // receive its events, so this ordering is the stub's own.
            Action one = () => { if (Interlocked.Decrement(ref left) == 0) c.Send(reply); };
            foreach (var (to, msg) in events) Deliver(to, msg, one);
            one();
        }

        static bool Full(Room r) => r.Max > 0 && r.Members.Count >= r.Max;

        // Takes c out of its room (rooms is locked); the room goes when empty, the others are told.
        void Leave(Conn c, List<(Conn, JsonObject)> events)
        {
            var room = c.Room;
            if (room == null) return;
            room.Members.Remove(c);
            c.Room = null;
            if (room.Members.Count == 0) rooms.Remove(room);
            foreach (var o in room.Members)
            {
                var msg = new JsonObject { ["op"] = "left", ["actor"] = c.Actor };
                if (events != null) events.Add((o, msg)); else Deliver(o, msg, null);
            }
        }

        static void Deliver(Conn to, JsonObject msg, Action received)
        {
            bool open;
            lock (to.Pending)
            {
                msg["seq"] = ++to.Seq;
                open = !to.Closed;
                if (open) to.Pending[to.Seq] = received ?? (() => { });
            }
            if (open) to.Send(msg); else received?.Invoke();
        }
    }
}
