/*
 * Scans Photon's public lobby from the main menu: it connects the client, joins the lobby, takes
 * the first room list into RoomStore, and leaves the client as it found it (disconnected, and
 * offline mode put back). Each failure ends the scan with its menu.rooms.* text in
 * RoomStore.Error. One hidden, scene-persistent object carries the scanner.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using RepoManagerMod.MenuKit;
using UnityEngine;

namespace RepoManagerMod.Core
{
    internal sealed class RoomScanner : MonoBehaviour, IConnectionCallbacks, ILobbyCallbacks
    {
        /// <summary>A lobby that has not sent its list by then ends the scan with the timeout text.</summary>
        private const float TimeoutSeconds = 15f;

        private static RoomScanner _instance;
        private float _startedAt;
        private bool _restoreOffline;

        public static RoomScanner Ensure()
        {
            if (_instance) return _instance;
            var host = new GameObject("MenuKitRoomScanner") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(host);
            _instance = host.AddComponent<RoomScanner>();
            return _instance;
        }

        public void BeginScan()
        {
            if (RoomStore.Scanning) return;
            // 房间里连大厅会把自己踢下线，只允许在主菜单扫描。
            if (!SemiFunc.IsMainMenu()) { RoomStore.Error = MenuKitLoc.T("menu.rooms.mainMenuOnly"); return; }
            if (PhotonNetwork.PhotonServerSettings == null || string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime))
            { RoomStore.Error = MenuKitLoc.T("menu.rooms.noPhoton"); return; }
            var state = PhotonNetwork.NetworkClientState;
            if (PhotonNetwork.InRoom || (state != ClientState.PeerCreated && state != ClientState.Disconnected))
            { RoomStore.Error = MenuKitLoc.T("menu.rooms.busy"); return; }

            _restoreOffline = PhotonNetwork.OfflineMode;
            PhotonNetwork.OfflineMode = false;
            PhotonNetwork.AddCallbackTarget(this);
            RoomStore.Scanning = true;
            RoomStore.Error = null;
            _startedAt = Time.realtimeSinceStartup;
            if (!PhotonNetwork.ConnectUsingSettings()) End(MenuKitLoc.T("menu.rooms.connectFail") + "ConnectUsingSettings");
            else Log.Info("[房间页] 开始扫描公开房间");
        }

        private void Update()
        {
            if (RoomStore.Scanning && Time.realtimeSinceStartup - _startedAt > TimeoutSeconds) End(MenuKitLoc.T("menu.rooms.timeout"));
        }

        public void OnConnectedToMaster()
        {
            if (!RoomStore.Scanning || PhotonNetwork.InLobby || PhotonNetwork.NetworkClientState == ClientState.JoiningLobby) return;
            if (!PhotonNetwork.JoinLobby()) End(MenuKitLoc.T("menu.rooms.joinLobbyFail") + PhotonNetwork.NetworkClientState);
        }

        public void OnDisconnected(DisconnectCause cause)
        {
            if (RoomStore.Scanning) End(MenuKitLoc.T("menu.rooms.connectFail") + cause);
        }

        public void OnJoinedLobby() { }

        public void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            if (!RoomStore.Scanning) return;
            // The source names an empty lobby, a list with no listed room, or a plain scan.
            bool empty = roomList.Count == 0;
            RoomStore.Take(roomList, "");
            RoomStore.Source = MenuKitLoc.T(empty ? "menu.rooms.sourceEmpty" : RoomStore.TotalRooms == 0 ? "menu.rooms.sourceNone" : "menu.rooms.sourceMod");
            End(empty ? MenuKitLoc.T("menu.rooms.lobbyEmpty") : null);
        }

        /// <summary>Ends the scan with an error text (null on success) and gives the client back.</summary>
        private void End(string error)
        {
            RoomStore.Scanning = false;
            RoomStore.Error = error;
            PhotonNetwork.RemoveCallbackTarget(this);
            PhotonNetwork.Disconnect();
            PhotonNetwork.OfflineMode = _restoreOffline;
            if (error != null) Log.Warn("[房间页] 扫描结束：" + error);
            else Log.Info("[房间页] 扫描完成：" + RoomStore.TotalRooms + " 个房间");
        }
    }
}
