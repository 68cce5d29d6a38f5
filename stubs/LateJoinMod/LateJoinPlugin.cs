/*
 * Stand-in for the third-party late-join plug-in (GUID belraVel.StarLinkLateJoin): its settings as
 * private ConfigEntry fields bound to its own .cfg, one more setting than the mod's catalog knows,
 * and a yield flag it sets while its compatibility mode is on and another late-join plug-in is
 * loaded. It does no late-join work of its own.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace StarLinkLateJoin
{
    public enum LogLevel { None, Error, Warning, Message, Info, Debug, All }

    [BepInPlugin(Guid, "StarLink LateJoin", "1.4.2")]
    public sealed class LateJoinPlugin : BaseUnityPlugin
    {
        public const string Guid = "belraVel.StarLinkLateJoin";

        private ConfigEntry<bool> Enabled;
        private ConfigEntry<bool> CompatibilityMode;
        private ConfigEntry<bool> PublicRoomPrefixEnabled;
        private ConfigEntry<bool> PublicRoomPrefixAutoVersion;
        private ConfigEntry<string> PublicRoomPrefix;
        private ConfigEntry<bool> ShowPlayerList;
        private ConfigEntry<bool> ShowRoomStatus;
        private ConfigEntry<bool> PlayerListShowJoinStatus;
        private ConfigEntry<bool> PlayerListOnlyLevelShop;
        private ConfigEntry<int> PlayerListMaxPlayers;
        private ConfigEntry<int> PlayerListNamesPerLine;
        private ConfigEntry<int> PlayerListFontSize;
        private ConfigEntry<float> PlayerListWidth;
        private ConfigEntry<float> PlayerListHighlightSeconds;
        private ConfigEntry<bool> ForceOpenRoom;
        private ConfigEntry<bool> AllowInTruck;
        private ConfigEntry<bool> AllowInLevel;
        private ConfigEntry<bool> AllowInShop;
        private ConfigEntry<bool> AllowInArena;
        private ConfigEntry<bool> SpawnAtLastPosition;
        private ConfigEntry<bool> KillIfPreviouslyDead;
        private ConfigEntry<bool> ForceReloadOnLateJoin;
        private ConfigEntry<bool> LockLobbyOnLevelGenerationFailure;
        private ConfigEntry<LogLevel> ModLogLevel;
        /// <summary>Not in the mod's catalog.</summary>
        private ConfigEntry<float> JoinGraceSeconds;

        private bool compatibilityYielded;

        private void Awake()
        {
            Enabled = Config.Bind("General", "Enabled", true, "Master switch.");
            CompatibilityMode = Config.Bind("General", "CompatibilityMode", true, "Step aside when another late-join mod is loaded.");
            PublicRoomPrefixEnabled = Config.Bind("Room List", "PublicRoomPrefixEnabled", true, "Prefix public room names.");
            PublicRoomPrefixAutoVersion = Config.Bind("Room List", "PublicRoomPrefixAutoVersion", true, "Take the prefix version from the DLL.");
            PublicRoomPrefix = Config.Bind("Room List", "PublicRoomPrefix", "[LJ]", "Prefix when the automatic version is off.");
            ShowPlayerList = Config.Bind("Player List", "ShowPlayerList", true, "Show the joined-player list.");
            ShowRoomStatus = Config.Bind("Player List", "ShowRoomStatus", true, "Show version and room state above the list.");
            PlayerListShowJoinStatus = Config.Bind("Player List", "PlayerListShowJoinStatus", true, "Mark late joiners.");
            PlayerListOnlyLevelShop = Config.Bind("Player List", "PlayerListOnlyLevelShop", false, "Only in level and shop.");
            PlayerListMaxPlayers = Config.Bind("Player List", "PlayerListMaxPlayers", 0, "0 = no limit.");
            PlayerListNamesPerLine = Config.Bind("Player List", "PlayerListNamesPerLine", 3, "Names per line.");
            PlayerListFontSize = Config.Bind("Player List", "PlayerListFontSize", 14, "Pixels.");
            PlayerListWidth = Config.Bind("Player List", "PlayerListWidth", 320f, "Pixels.");
            PlayerListHighlightSeconds = Config.Bind("Player List", "PlayerListHighlightSeconds", 8f, "Highlight time for new players.");
            ForceOpenRoom = Config.Bind("Late Join", "ForceOpenRoom", true, "Force the room open and visible.");
            AllowInTruck = Config.Bind("Late Join", "AllowInTruck", true, "");
            AllowInLevel = Config.Bind("Late Join", "AllowInLevel", true, "");
            AllowInShop = Config.Bind("Late Join", "AllowInShop", true, "");
            AllowInArena = Config.Bind("Late Join", "AllowInArena", false, "");
            SpawnAtLastPosition = Config.Bind("Late Join", "SpawnAtLastPosition", true, "");
            KillIfPreviouslyDead = Config.Bind("Late Join", "KillIfPreviouslyDead", true, "");
            ForceReloadOnLateJoin = Config.Bind("Advanced", "ForceReloadOnLateJoin", false, "Reload the level on each join.");
            LockLobbyOnLevelGenerationFailure = Config.Bind("Advanced", "LockLobbyOnLevelGenerationFailure", true, "");
            ModLogLevel = Config.Bind("Debug", "ModLogLevel", LogLevel.Info, "Log level.");
            JoinGraceSeconds = Config.Bind("Late Join", "JoinGraceSeconds", 5f, "Seconds a joiner is ignored by enemies.");
            Logger.LogInfo("StarLink LateJoin 1.4.2 loaded");
        }

        private void Update()
        {
            compatibilityYielded = CompatibilityMode.Value && Chainloader.PluginInfos.Keys.Any(g =>
                g != Guid && g.IndexOf("late", StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
