/*
 * Stand-in for Photon Realtime's types: rooms as the lobby lists them, players, client states,
 * the callback interfaces and the event options that the mod and the game use.
 */
using System.Collections.Generic;

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, JoiningLobby, JoinedLobby,
        Joining, Joined, Disconnecting, Disconnected
    }

    public enum DisconnectCause { None, DisconnectByClientLogic, ExceptionOnConnect }

    public class RoomInfo
    {
        public RoomInfo(string name, int playerCount, int maxPlayers, bool isOpen, bool isVisible)
        {
            Name = name; PlayerCount = playerCount; MaxPlayers = maxPlayers; IsOpen = isOpen; IsVisible = isVisible;
        }
        public string Name { get; }
        public int PlayerCount { get; set; }
        public int MaxPlayers { get; set; }
        public bool IsOpen { get; set; }
        public bool IsVisible { get; set; }
        public bool RemovedFromList { get; set; }
        public override string ToString() => $"{Name} {PlayerCount}/{MaxPlayers}";
    }

    public class Room : RoomInfo
    {
        public Room(string name, int maxPlayers) : base(name, 0, maxPlayers, true, true) { }
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public new int PlayerCount => Players.Count;
    }

    public class Player
    {
        public Player(int actorNumber, string nickName, bool isLocal) { ActorNumber = actorNumber; NickName = nickName; IsLocal = isLocal; }
        public int ActorNumber { get; }
        public string NickName { get; set; }
        public bool IsLocal { get; }
        /// <summary>
        /// Stored and set directly in this stub; Photon works it out from the room's master client
        /// actor number.
        /// </summary>
        public bool IsMasterClient { get; internal set; }
        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    public interface IConnectionCallbacks
    {
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    /// <summary>
    /// Empty here; Photon's options also carry receivers, caching and target actors.
    /// </summary>
    public class RaiseEventOptions { }

    public struct SendOptions
    {
        public bool Reliability;
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}
