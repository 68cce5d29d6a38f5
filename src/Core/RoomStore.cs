/*
 * Holds the last public-room list that a scan or the game's own list delivered, with when and
 * from where it came, and the totals the rooms page shows. All state is static: the page reads it
 * fresh every frame, and RoomScanner and RoomListPatch write it.
 */
using System;
using System.Collections.Generic;
using Photon.Realtime;

namespace RepoManagerMod.Core
{
    /// <summary>一个公开房间：房名即房间码。</summary>
    internal sealed class RoomEntry
    {
        public string Name = "";
        public string Title = "";
        public string Display = "";
        public int Players;
        public int Max;
        public bool Joinable;
    }

    internal static class RoomStore
    {
        public static readonly List<RoomEntry> Rooms = new List<RoomEntry>();
        public static bool HasData;
        public static bool Scanning;
        public static string Error;
        public static string Source = "";
        public static DateTime UpdatedAt;

        public static int TotalRooms => Rooms.Count;
        public static int JoinableRooms { get { int n = 0; foreach (var r in Rooms) if (r.Joinable) n++; return n; } }
        public static int TotalPlayers { get { int n = 0; foreach (var r in Rooms) n += r.Players; return n; } }

        /// <summary>
        /// Replaces the list with the listed rooms of <paramref name="list"/>; rooms that Photon
        /// marks as removed are left out. A room is joinable while it is open, visible and not
        /// full (a maximum of 0 means no limit).
        /// </summary>
        public static void Take(List<RoomInfo> list, string source)
        {
            Rooms.Clear();
            foreach (var info in list ?? new List<RoomInfo>())
            {
                if (info == null || info.RemovedFromList) continue;
                Rooms.Add(new RoomEntry
                {
                    Name = info.Name ?? "",
                    Title = info.Name ?? "",
                    Display = info.Name ?? "",
                    Players = info.PlayerCount,
                    Max = info.MaxPlayers,
                    Joinable = info.IsOpen && info.IsVisible && (info.MaxPlayers == 0 || info.PlayerCount < info.MaxPlayers),
                });
            }
            HasData = true;
            Error = null;
            Source = source;
            UpdatedAt = DateTime.Now;
        }
    }
}
