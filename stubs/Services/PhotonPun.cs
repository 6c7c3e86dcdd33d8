// Stand-in for Photon PUN's API (PhotonNetwork, PhotonView, RPCs, callbacks), backed by the per-device client in PhotonClient.cs.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Stubs;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        internal static PhotonClient Client => World.Current.Service<PhotonClient>();

        public static bool IsConnected => Client.Connected;
        public static bool InRoom => Client.Room != null;
        public static string NickName { get => Client.NickName; set => Client.NickName = value ?? ""; }
        public static string GameVersion { get => Client.GameVersion; set => Client.GameVersion = value; }
        /// <summary>
        /// The value is only stored. Nothing here loads the master client's scene on the other
        /// clients, as PUN does.
        /// </summary>
        public static bool AutomaticallySyncScene { get => Client.SyncScene; set => Client.SyncScene = value; }
        public static Room CurrentRoom => Client.Room;
        public static Player[] PlayerList =>
            Client.Room == null ? new Player[0] : Client.Room.Players.Values.OrderBy(p => p.ActorNumber).ToArray();

        public static bool ConnectUsingSettings() => Client.Connect();

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers) =>
            Client.Request(new JsonObject { ["op"] = "random", ["props"] = PhotonClient.ToJson(expectedCustomRoomProperties), ["max"] = expectedMaxPlayers });

        /// <summary>
        /// The matchmaking mode, lobby and SQL filter are ignored.
        /// </summary>
        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter) =>
            JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers);

        public static bool JoinRoom(string roomName) =>
            Client.Request(new JsonObject { ["op"] = "join", ["room"] = roomName });

        public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            // The typedLobby argument is ignored here.
            var o = roomOptions ?? new RoomOptions();
            return Client.Request(new JsonObject
            {
                ["op"] = "create", ["room"] = roomName ?? "", ["max"] = o.MaxPlayers, ["props"] = PhotonClient.ToJson(o.CustomRoomProperties),
                ["lobby"] = new JsonArray((o.CustomRoomPropertiesForLobby ?? new string[0]).Select(k => (JsonNode)k).ToArray())
            });
        }

        public static bool LeaveRoom()
        {
            var c = Client;
            if (c.Room == null) { Debug.LogError("LeaveRoom: not in a room"); return false; }
            c.Room = null;   // no longer in the room at once; OnConnectedToMaster follows the relay's answer
            return c.Request(new JsonObject { ["op"] = "leave" });
        }
    }

    public enum RpcTarget { All }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;

        /// <summary>The room's master client (lowest actor number); this client's player outside a room.</summary>
        public Player Controller
        {
            get
            {
                var c = PhotonNetwork.Client;
                // This is always the lowest actor number, whatever the view's owner, unlike PUN,
                // where a view a player instantiated is controlled by that player.
                return c.Room?.Players.Values.OrderBy(p => p.ActorNumber).FirstOrDefault() ?? c.Local;
            }
        }

        public static PhotonView Get(Component component) => component.GetComponent<PhotonView>();

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            parameters ??= new object[0];
            var c = PhotonNetwork.Client;
            if (c.Room != null)
                c.Request(new JsonObject { ["op"] = "rpc", ["view"] = ViewID, ["method"] = methodName, ["args"] = JsonSerializer.SerializeToNode(parameters) });
            CallRpc(methodName, parameters.Length, (i, type) => Convert(parameters[i], type));
        }

        internal void Receive(string methodName, JsonArray args) =>
            CallRpc(methodName, args.Count, (i, type) => args[i]?.Deserialize(type));

        static object Convert(object v, Type type) =>
            v == null || type.IsInstanceOfType(v) ? v : System.Convert.ChangeType(v, type);

        // Calls the [PunRPC] methods of that name on this object's MonoBehaviours, any visibility, base classes included.
        void CallRpc(string methodName, int count, Func<int, Type, object> arg)
        {
            bool found = false;
            foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
                for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var ps = m.GetParameters();
                        if (m.Name != methodName || ps.Length != count || !m.IsDefined(typeof(PunRPC), true)) continue;
                        found = true;
                        try { m.Invoke(m.IsStatic ? null : mb, ps.Select((p, i) => arg(i, p.ParameterType)).ToArray()); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
            if (!found) Debug.LogError("RPC method '" + methodName + "' with " + count + " argument(s) not found on " + gameObject.name);
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() { PhotonNetwork.Client.Targets.Add(this); }
        public virtual void OnDisable() { PhotonNetwork.Client.Targets.Remove(this); }

        public virtual void OnConnectedToMaster() { }
        /// <summary>
        /// Never called in this stub.
        /// </summary>
        public virtual void OnJoinedLobby() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
    }
}
