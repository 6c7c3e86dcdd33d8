// Stand-in for Photon PUN's networking client: one per device (World.Current.Service), talking to the relay in stubs/Servers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Stubs;
using UnityEngine;

namespace Photon.Pun
{
    // Relay messages are read on a background thread into a queue; PhotonHandler's Update handles them on the loop thread.
    // Every request is tracked (World.Track) until the relay's reply is queued; events are acknowledged once queued.
    internal sealed class PhotonClient : IDisposable
    {
        public string NickName = "", GameVersion;
        public bool SyncScene;
        public Room Room;
        public Player Local;
        public readonly List<MonoBehaviourPunCallbacks> Targets = new List<MonoBehaviourPunCallbacks>();
        public bool Connected;

        GameObject handler;
        TcpClient tcp;
        StreamWriter writer;
        int nextId;
        readonly Dictionary<int, string> sentOps = new Dictionary<int, string>();     // loop thread only
        readonly Dictionary<int, TaskCompletionSource<bool>> waiting = new Dictionary<int, TaskCompletionSource<bool>>();
        readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();

        public bool Connect()
        {
            if (tcp != null) return false;
            if (handler == null)
            {
                handler = new GameObject("PhotonHandler");
                handler.AddComponent<PhotonHandler>();
                UnityEngine.Object.DontDestroyOnLoad(handler);
            }
            // The relay address comes from the host's settings, not from the app id and region in
            // PUN's server settings. GameVersion is never sent, so it does not separate players as
            // it does in PUN.
            string address = World.Current.Settings.TryGetValue("relay", out string a) ? a : "127.0.0.1:5055";
            int colon = address.LastIndexOf(':');
            var client = tcp = new TcpClient();
            World.Current.Track(client.ConnectAsync(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))).ContinueWith(t =>
            {
                if (t.IsFaulted) { inbox.Enqueue(new JsonObject { ["op"] = "refused" }); return; }
                writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                new Thread(() => Read(client)) { IsBackground = true }.Start();
                inbox.Enqueue(new JsonObject { ["op"] = "connected" });
            }));
            return true;
        }

        // The device ended: the relay sees the connection close, as when the app's process exits.
        // Leaving first: the relay's reply comes once the others have the news, so they settle.
        public void Dispose()
        {
            if (Room != null && Request(new JsonObject { ["op"] = "leave" }))
            {
                TaskCompletionSource<bool> done;
                lock (waiting) waiting.TryGetValue(nextId, out done);
                done?.Task.Wait(TimeSpan.FromSeconds(10));
            }
            tcp?.Close();
        }

        public bool Request(JsonObject msg)
        {
            if (!Connected) { Debug.LogError("Photon: " + msg["op"] + " needs a connection to the relay"); return false; }
            int id = ++nextId;
            msg["id"] = id;
            if ((string)msg["op"] != "rpc") msg["nick"] = NickName;
            sentOps[id] = (string)msg["op"];
            var done = new TaskCompletionSource<bool>();
            lock (waiting) waiting[id] = done;
            World.Current.Track(done.Task);
            Send(msg);
            return true;
        }

        void Send(JsonObject msg)
        {
            try { lock (writer) writer.WriteLine(msg.ToJsonString()); }
            catch (Exception e) { Debug.LogWarning("Photon: send failed: " + e.Message); }
        }

        void Read(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    var msg = JsonNode.Parse(line).AsObject();
                    inbox.Enqueue(msg);
                    if (msg["seq"] != null) Send(new JsonObject { ["op"] = "got", ["seq"] = (int)msg["seq"] });
                    TaskCompletionSource<bool> done = null;
                    if ((string)msg["op"] == "reply") lock (waiting) waiting.Remove((int)msg["id"], out done);
                    done?.TrySetResult(true);
                }
            }
            catch (Exception) { }
            inbox.Enqueue(new JsonObject { ["op"] = "closed" });
            lock (waiting) { foreach (var w in waiting.Values) w.TrySetResult(false); waiting.Clear(); }
        }

        // Loop thread: handles what the relay sent before this frame's turn (an answer to a request
        // made in a callback waits for the next frame, as a network round trip would).
        public void Drain()
        {
            for (int n = inbox.Count; n > 0 && inbox.TryDequeue(out var m); n--)
            {
                switch ((string)m["op"])
                {
                    case "connected":
                        Connected = true;
                        Call(t => t.OnConnectedToMaster());
                        break;
                    case "refused":
                        tcp = null;
                        Call(t => t.OnDisconnected(DisconnectCause.ExceptionOnConnect));
                        break;
                    case "closed":
                        tcp = null;
                        Connected = false;
                        Room = null;
                        Call(t => t.OnDisconnected(DisconnectCause.DisconnectByServerReasonUnknown));
                        break;
                    case "reply":
                        Reply(m);
                        break;
                    // Enter and left events only update the player list. OnPlayerEnteredRoom and
                    // OnPlayerLeftRoom, which PUN calls, are never called here.
                    case "enter":
                        if (Room != null) Room.Players[(int)m["actor"]] = new Player { ActorNumber = (int)m["actor"], NickName = (string)m["nick"] };
                        break;
                    case "left":
                        Room?.Players.Remove((int)m["actor"]);
                        break;
                    case "rpc":
                        if (Room != null) Deliver((int)m["view"], (string)m["method"], m["args"] as JsonArray ?? new JsonArray());
                        break;
                }
            }
        }

        void Reply(JsonObject m)
        {
            sentOps.Remove((int)m["id"], out string op);
            bool ok = (bool)m["ok"];
            short code = ok ? (short)0 : (short)(int)m["code"];
            string text = ok ? null : (string)m["msg"];
            // After leaving, only OnConnectedToMaster is called, where PUN also calls OnLeftRoom.
            // A failed CreateRoom only logs a warning, where PUN calls OnCreateRoomFailed.
            if (op == "leave") Call(t => t.OnConnectedToMaster());
            else if (op == "rpc" || op == null) { }
            else if (ok)
            {
                Room = new Room();
                foreach (var p in m["players"].AsArray())
                    Room.Players[(int)p["actor"]] = new Player { ActorNumber = (int)p["actor"], NickName = (string)p["nick"] };
                Local = Room.Players[(int)m["actor"]];
                Call(t => t.OnJoinedRoom());
            }
            else if (op == "random") Call(t => t.OnJoinRandomFailed(code, text));
            else if (op == "join") Call(t => t.OnJoinRoomFailed(code, text));
            else Debug.LogWarning("Photon: CreateRoom failed: " + code + " " + text);
        }

        void Call(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (var t in Targets.ToArray())
            {
                try { callback(t); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Deliver(int viewId, string method, JsonArray args)
        {
            foreach (var root in World.Current.Roots)
            {
                var view = FindView(root.transform, viewId);
                if (view != null) { view.Receive(method, args); return; }
            }
            Debug.LogWarning("Photon: no PhotonView " + viewId + " for RPC " + method);
        }

        static PhotonView FindView(Transform t, int viewId)
        {
            var v = t.GetComponent<PhotonView>();
            if (v != null && v.ViewID == viewId) return v;
            foreach (Transform child in t)
                if ((v = FindView(child, viewId)) != null) return v;
            return null;
        }

        internal static JsonObject ToJson(Hashtable h)
        {
            var o = new JsonObject();
            if (h != null)
                foreach (var kv in h) o[kv.Key.ToString()] = JsonSerializer.SerializeToNode(kv.Value);
            return o;
        }
    }

    internal sealed class PhotonHandler : MonoBehaviour
    {
        void Update() { PhotonNetwork.Client.Drain(); }
    }
}
