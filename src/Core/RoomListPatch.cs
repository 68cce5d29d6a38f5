/*
 * Harmony postfix on the game's own server-list page: when the game receives Photon's room list,
 * a copy goes into RoomStore with the "game list" source. The game's list and behaviour are left
 * unchanged.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Realtime;
using RepoManagerMod.MenuKit;

namespace RepoManagerMod.Core
{
    [HarmonyPatch(typeof(MenuPageServerList), nameof(MenuPageServerList.OnRoomListUpdate))]
    internal static class RoomListPatch
    {
        private static void Postfix(List<RoomInfo> roomList)
        {
            try { RoomStore.Take(roomList, MenuKitLoc.T("menu.rooms.sourceGame")); }
            catch (System.Exception e) { Log.Warn("[房间页] 读取游戏房间列表失败：" + e.Message); }
        }
    }
}
