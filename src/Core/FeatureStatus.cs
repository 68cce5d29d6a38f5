/*
 * Detects which game capabilities exist by resolving candidate type names through GameReflector,
 * caching per-capability results and resolved types until Invalidate clears both. Players are
 * found by reflection. EnumeratePlayers first finds scene objects of the player-controller type,
 * then falls back to a static player collection on Photon's network type. GetLocalPlayerRaw
 * scans that list for a true local flag before asking Photon for LocalPlayer. The static helpers
 * read a flag or an integer from a player object and return false or 0 whenever the read fails.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;

namespace RepoManagerMod.Core
{
    /// <summary>
    /// 受管功能在「当前游戏版本」上的可用性探测结果（支持 / 不支持）。
    /// </summary>
    public sealed class FeatureStatus
    {
        /// <summary>
        /// A fresh instance reports supported, which is also what GetStatus returns for a
        /// capability never probed.
        /// </summary>
        public bool Supported = true;
        // 不支持时给出原因
        public string Reason = "";
    }

    /// <summary>
    /// 对 R.E.P.O. 原版代码的适配层：按候选类型名探测能力、解析类型（带缓存），
    /// 通过反射枚举玩家、找本机玩家，以及一组常用的玩家字段快捷封装。
    /// </summary>
    internal sealed class GameBridge
    {
        /// <summary>
        /// Keyed by capability alone, so a second Probe for the same capability with other
        /// candidates returns the first result.
        /// </summary>
        private readonly Dictionary<string, FeatureStatus> _statusCache = new Dictionary<string, FeatureStatus>();
        /// <summary>
        /// Keyed by capability plus the candidate list, and null results are stored too, so a
        /// missing type is not searched again until Invalidate.
        /// </summary>
        private readonly Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();

        // 各能力的候选类型名。新版本改名时只改这里对应的一行
        public static readonly string[] PlayerControllerTypes = { "PlayerController", "Player", "PlayerBody" };
        public static readonly string[] PlayerHealthTypes = { "PlayerHealth", "Health", "PlayerHealthData", "PlayerHealthManager" };
        // Photon 自带的玩家集合（PhotonNetwork.PlayerList / OtherPlayers）所在的类型
        public static readonly string[] PhotonNetworkTypes = { "Photon.Pun.PhotonNetwork", "PhotonNetwork" };
        public static readonly string[] MoneyManagerTypes = { "RoundManager", "MoneyManager", "GameNetworkManager", "LobbyManager", "Weight" };
        public static readonly string[] ShopTypes = { "ShopItem", "Shop", "Terminal", "ObjectPlacer", "ShopTerminal" };
        public static readonly string[] LevelTypes = { "LevelManager", "RoundManager", "LevelObjective", "SceneManager" };
        public static readonly string[] ArenaTypes = { "ArenaManager", "ArenaDirector", "Arena" };
        public static readonly string[] ExtractionTypes = { "ExtractionPoint", "ExtractionPointTrigger", "StartMatchLever", "ExitPoint" };
        public static readonly string[] MapTypes = { "LevelManager", "Map", "RoomMap", "ScanNode", "MapManager" };
        public static readonly string[] SpawnerTypes = { "ObjectPlacer", "ItemSpawner", "EnemySpawner", "ResourcePrefab", "PrefabDatabase" };

        /// <summary>探测一个能力是否可用（类型存在即视为可用）。结果被缓存，直到 <see cref="Invalidate"/>。</summary>
        public FeatureStatus Probe(string capability, string[] typeCandidates, string description)
        {
            if (_statusCache.TryGetValue(capability, out FeatureStatus cached)) return cached;

            var status = new FeatureStatus();
            Type t = ResolveType(capability, typeCandidates);
            if (t != null)
            {
                status.Supported = true;
                status.Reason = "";
                Log.Debug("[适配] 能力 " + capability + " 可用（类型 " + t.FullName + "）。");
            }
            else
            {
                status.Supported = false;
                // The reason quotes the description and every candidate name joined by " / ".
                status.Reason = "未在游戏程序集中找到候选类型（" + description + "；候选：" + string.Join(" / ", typeCandidates) + "）。";
                Log.Warn("[适配] 能力 " + capability + " 不可用：" + status.Reason);
            }
            _statusCache[capability] = status;
            return status;
        }

        public FeatureStatus GetStatus(string capability)
        {
            // A capability that was never probed gets a new default status, which is not cached
            // and reports supported.
            return _statusCache.TryGetValue(capability, out FeatureStatus s) ? s : new FeatureStatus();
        }

        /// <summary>能力状态和类型缓存都丢弃，下次重新探测。</summary>
        public void Invalidate()
        {
            _statusCache.Clear();
            _typeCache.Clear();
        }

        public Type ResolveType(string capability, string[] candidates)
        {
            // For example, capability "player" with the controller candidates gives the key
            // "player|PlayerController,Player,PlayerBody".
            string key = capability + "|" + string.Join(",", candidates);
            if (_typeCache.TryGetValue(key, out Type cached)) return cached;
            Type t = GameReflector.FindType(candidates);
            _typeCache[key] = t;
            return t;
        }

        // ---- 玩家枚举 ------------------------------------------------------------------------

        /// <summary>
        /// 枚举本局所有玩家：先对玩家控制器类型（<see cref="PlayerControllerTypes"/>）调用
        /// UnityEngine.Object.FindObjectsOfType；场景里没有时才退回 Photon 自带的玩家集合
        /// （PhotonNetwork.PlayerList / OtherPlayers 等）。
        /// </summary>
        public List<object> EnumeratePlayers()
        {
            var players = new List<object>();

            // Types here are looked up through GameReflector on every call rather than through the
            // caches.
            Type controllerType = GameReflector.FindType(PlayerControllerTypes);
            if (controllerType != null)
            {
                // UnityEngine.Object is resolved by name, so FindObjectsOfType is called
                // reflectively with the controller type as its argument.
                Type objectType = GameReflector.FindType(new[] { "UnityEngine.Object", "Object" });
                if (objectType != null)
                {
                    ReflectResult found = GameReflector.InvokeStatic(objectType, "FindObjectsOfType", new object[] { controllerType });
                    if (found.Success)
                    {
                        foreach (object p in GameReflector.SafeEnumerable(found.Value)) players.Add(p);
                        // The level's controllers are returned as they are; only an empty scene
                        // falls through to Photon's collection.
                        if (players.Count > 0) return players;
                    }
                }
            }

            Type ptype = GameReflector.FindType(PhotonNetworkTypes);
            if (ptype != null)
            {
                ReflectResult r = GameReflector.ProbeStaticMember(ptype, "PlayerList", "OtherPlayers", "ConnectedPlayers", "Players");
                if (r.Success)
                {
                    foreach (object p in GameReflector.SafeEnumerable(r.Value)) players.Add(p);
                }
            }

            if (players.Count == 0) Log.Debug("[适配] 玩家列表为空：Photon 集合与场景枚举均未取到玩家对象。");
            return players;
        }

        /// <summary>本机玩家的原始对象：先在玩家列表里找 IsLocal 为真的，
        /// 退回 <see cref="PhotonNetworkTypes"/> 的 <c>LocalPlayer</c>。</summary>
        public object GetLocalPlayerRaw()
        {
            foreach (object p in EnumeratePlayers())
            {
                // A failed probe or a value that does not convert to bool just moves on to the
                // next player.
                ReflectResult r = GameReflector.ProbeInstanceMember(p, "IsLocal", "isLocalPlayer", "localPlayer", "IsLocalPlayer");
                if (r.Success && GameReflector.TryAsBool(r.Value, out bool isLocal) && isLocal) return p;
            }
            Type ptype = GameReflector.FindType(PhotonNetworkTypes);
            if (ptype != null)
            {
                ReflectResult r = GameReflector.ProbeStaticMember(ptype, "LocalPlayer", "localPlayer");
                // Returns whatever the probe read, which may itself be null. Null is returned only
                // when both lookups fail.
                if (r.Success) return r.Value;
            }
            return null;
        }

        // ---- 常用玩家字段的快捷封装 ------------------------------------------------------------

        public static bool ReadFlag(object player, params string[] memberNames)
        {
            if (player == null) return false;
            ReflectResult r = GameReflector.ProbeInstanceMember(player, memberNames);
            // Returns false for a null player, a failed probe, an unconvertible value or a false
            // value.
            return r.Success && GameReflector.TryAsBool(r.Value, out bool b) && b;
        }

        public static int ReadInt(object player, params string[] memberNames)
        {
            if (player == null) return 0;
            ReflectResult r = GameReflector.ProbeInstanceMember(player, memberNames);
            // Any failure yields 0, which callers cannot tell apart from a real 0.
            return r.Success && GameReflector.TryAsInt(r.Value, out int i) ? i : 0;
        }
    }
}
