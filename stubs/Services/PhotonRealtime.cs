// Stand-in for Photon Realtime's room and player types and ExitGames' Hashtable, as the game's Launcher uses them.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Plain data holders imitating the ExitGames and Photon Realtime types the matchmaking code
    /// reads; no server connection stands behind Room or Player here.
    /// </summary>
    public class Hashtable : Dictionary<object, object> { }

    public static class Extensions
    {
        public static string ToStringFull<T>(this T[] a) => string.Join(", ", a.Select(x => x?.ToString() ?? "null"));
    }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    public class Player
    {
        public string NickName { get; internal set; }
        public int ActorNumber { get; internal set; }
        public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
    }

    public class Room
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int PlayerCount => Players.Count;
    }

    public class RoomOptions
    {
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
        public int MaxPlayers;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public enum MatchmakingMode { RandomMatching }

    public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerReasonUnknown }
}
