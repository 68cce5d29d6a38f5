/*
 * Stand-in for PUN's PhotonNetwork and the lobby server behind it. The local client is offline
 * single-player by default; the host can make it the master or a plain client of a room, and sets
 * the rooms the lobby lists and whether the server answers. Connecting and joining the lobby are
 * answered through the callbacks on later frames, from a handler object that lives across scenes.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>How the stand-in server treats a connect: answers, never answers, or refuses.</summary>
    public enum ServerMode { Answer, Silent, Refuse }

    public sealed class AppSettings { public string AppIdRealtime = ""; }
    public sealed class ServerSettings { public AppSettings AppSettings = new AppSettings(); }

    public static class PhotonNetwork
    {
        static readonly List<object> Targets = new List<object>();
        static readonly Queue<System.Action> Due = new Queue<System.Action>();
        static PhotonHandler _handler;

        public static ServerMode Server { get; set; } = ServerMode.Answer;
        /// <summary>The rooms the lobby lists, set by the host.</summary>
        public static List<RoomInfo> LobbyRooms { get; } = new List<RoomInfo>();
        /// <summary>Events raised with RaiseEvent, for the host's state print.</summary>
        public static List<string> SentEvents { get; } = new List<string>();

        /// <summary>Null until the game has set Photon up.</summary>
        public static ServerSettings PhotonServerSettings { get; set; }
        public static bool OfflineMode { get; set; } = true;
        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
        public static bool IsConnected => OfflineMode || (NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected);
        public static bool InLobby => NetworkClientState == ClientState.JoinedLobby;
        public static Room CurrentRoom { get; private set; }
        public static bool InRoom => CurrentRoom != null;
        public static Player LocalPlayer { get; private set; } = new Player(1, "Player", true) { IsMasterClient = true };
        public static bool IsMasterClient => OfflineMode || (CurrentRoom != null && LocalPlayer.IsMasterClient);
        public static Player[] PlayerList => CurrentRoom?.Players.Values.OrderBy(p => p.ActorNumber).ToArray() ?? new Player[0];

        public static void AddCallbackTarget(object target) { if (!Targets.Contains(target)) Targets.Add(target); }
        public static void RemoveCallbackTarget(object target) => Targets.Remove(target);

        public static bool ConnectUsingSettings()
        {
            if (OfflineMode || NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected) return false;
            NetworkClientState = ClientState.ConnectingToMasterServer;
            if (Server == ServerMode.Answer) Later(() => { NetworkClientState = ClientState.ConnectedToMasterServer; Each<IConnectionCallbacks>(c => c.OnConnectedToMaster()); });
            else if (Server == ServerMode.Refuse) Later(() => { NetworkClientState = ClientState.Disconnected; Each<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.ExceptionOnConnect)); });
            return true;
        }

        public static bool JoinLobby()
        {
            if (NetworkClientState != ClientState.ConnectedToMasterServer) return false;
            NetworkClientState = ClientState.JoiningLobby;
            Later(() =>
            {
                NetworkClientState = ClientState.JoinedLobby;
                Each<ILobbyCallbacks>(c => c.OnJoinedLobby());
                Later(() => { if (InLobby) Each<ILobbyCallbacks>(c => c.OnRoomListUpdate(LobbyRooms.Where(r => r.IsVisible).ToList())); });
            });
            return true;
        }

        public static void Disconnect()
        {
            if (NetworkClientState == ClientState.PeerCreated || NetworkClientState == ClientState.Disconnected) return;
            NetworkClientState = ClientState.Disconnecting;
            Later(() => { NetworkClientState = ClientState.Disconnected; Each<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic)); });
        }

        public static bool RaiseEvent(byte eventCode, object content, RaiseEventOptions options, SendOptions sendOptions)
        {
            if (!IsConnected) return false;
            SentEvents.Add($"{eventCode}: {content}");
            return true;
        }

        /// <summary>Host side: offline single-player (no room), or master / plain client of a room
        /// with the given other players.</summary>
        public static void SetRole(bool inRoom, bool master, string roomName = "HostRoom")
        {
            OfflineMode = !inRoom;
            NetworkClientState = inRoom ? ClientState.Joined : ClientState.PeerCreated;
            LocalPlayer = new Player(1, LocalPlayer.NickName, true) { IsMasterClient = !inRoom || master };
            CurrentRoom = null;
            if (!inRoom) return;
            CurrentRoom = new Room(roomName, 6);
            CurrentRoom.Players[1] = LocalPlayer;
            if (!master) CurrentRoom.Players[2] = new Player(2, "Host", false) { IsMasterClient = true };
        }

        /// <summary>Host side: a fresh start of the game's network state.</summary>
        public static void Reset()
        {
            Targets.Clear(); Due.Clear(); LobbyRooms.Clear(); SentEvents.Clear();
            Server = ServerMode.Answer;
            PhotonServerSettings = null;
            SetRole(false, true);
        }

        /// <summary>Host side: a player joins the current room.</summary>
        public static Player AddRoomPlayer(string nickName)
        {
            if (CurrentRoom == null) return null;
            int n = CurrentRoom.Players.Keys.DefaultIfEmpty(0).Max() + 1;
            return CurrentRoom.Players[n] = new Player(n, nickName, false);
        }

        static void Each<T>(System.Action<T> call) { foreach (var t in Targets.OfType<T>().ToList()) call(t); }

        static void Later(System.Action action)
        {
            if (_handler == null || !_handler)
            {
                var go = new GameObject("PhotonMono");
                Object.DontDestroyOnLoad(go);
                _handler = go.AddComponent<PhotonHandler>();
            }
            Due.Enqueue(action);
        }

        /// <summary>Runs what fell due last frame: one server answer per frame.</summary>
        internal static void Dispatch() { if (Due.Count > 0) Due.Dequeue()(); }
    }

    /// <summary>Delivers the server's answers on the frames after a request.</summary>
    public sealed class PhotonHandler : MonoBehaviour
    {
        private void Update() => PhotonNetwork.Dispatch();
    }

    /// <summary>Base for behaviours that receive the callbacks while enabled.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviour, IConnectionCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
    }
}
