/*
 * Builds a catalog for each spawn kind by reflecting over the game's spawner type, then spawns
 * catalog entries at a resolved point. GetCatalog enumerates a kind once, caches the entries and
 * keeps the underlying prefab object for each entry name. Spawn later needs that stored object, so
 * an entry must come from this instance's catalog. Items, valuables and decorations spawn at once,
 * while enemies are queued with a countdown that the owner must advance by calling Update every
 * frame. Spawning tries the spawner singleton's methods first and falls back to instantiating the
 * prefab directly.
 */
using System;
using System.Collections.Generic;
using RepoManagerMod.Core;
using UnityEngine;

namespace RepoManagerMod.Modules
{
    /// <summary>
    /// 生成模块：物品 / 贵重物品 / 敌人 / 装饰 列表生成。
    /// 生成条目来自游戏自带的资源库/生成器反射枚举；无法枚举到的类别判定为不支持。
    /// 敌人生成走 3s 倒计时。
    /// </summary>
    public sealed class SpawnManager
    {
        /// <summary>
        /// Starting value of every queued enemy spawn's remaining time.
        /// </summary>
        private const float EnemyCountdownSeconds = 3f;

        private readonly GameBridge _bridge;
        /// <summary>
        /// Filled lazily by GetCatalog and never cleared in this class. An empty catalog is kept as
        /// well, so each kind is enumerated once per instance.
        /// </summary>
        private readonly Dictionary<SpawnKind, List<SpawnEntry>> _catalogCache = new Dictionary<SpawnKind, List<SpawnEntry>>();
        /// <summary>
        /// Keyed by entry name across all kinds. When two elements share a name, the later one
        /// overwrites the earlier, so both entries spawn that later object.
        /// </summary>
        private readonly Dictionary<string, object> _rawByEntryId = new Dictionary<string, object>();
        /// <summary>
        /// Kept in insertion order. All entries start with the same time and lose the same delta
        /// each frame, so the first one always has the least time left.
        /// </summary>
        private readonly List<PendingSpawn> _pending = new List<PendingSpawn>();

        /// <summary>敌人生成倒计时是否进行中（用于叠加层提示）。</summary>
        public bool IsCounting { get { return _pending.Count > 0; } }

        /// <summary>倒计时剩余秒数（按最早一个计算；无倒计时返回 0）。</summary>
        public float CountdownLeft
        {
            get
            {
                if (_pending.Count == 0) { return 0f; }
                // The oldest request is read. With one request queued at 3 s and another added 1 s
                // later, this reports 2 s, not 3 s.
                return _pending[0].Remaining;
            }
        }

        /// <summary>进行中的倒计时数量（用于叠加层提示）。</summary>
        public int PendingCount { get { return _pending.Count; } }

        internal SpawnManager(GameBridge bridge)
        {
            _bridge = bridge;
        }

        /// <summary>物品目录。</summary>
        public List<SpawnEntry> GetItems() { return GetCatalog(SpawnKind.Item); }

        /// <summary>贵重物品目录。</summary>
        public List<SpawnEntry> GetValuables() { return GetCatalog(SpawnKind.Valuable); }

        /// <summary>敌人目录。</summary>
        public List<SpawnEntry> GetEnemies() { return GetCatalog(SpawnKind.Enemy); }

        /// <summary>装饰目录。</summary>
        public List<SpawnEntry> GetDecors() { return GetCatalog(SpawnKind.Decor); }

        /// <summary>按类别取目录（缓存，列表 OnGUI 每帧只读缓存）。</summary>
        public List<SpawnEntry> GetCatalog(SpawnKind kind)
        {
            List<SpawnEntry> cached;
            // Cached lists are returned as they are, so a caller that changes one changes the
            // cache.
            if (_catalogCache.TryGetValue(kind, out cached)) { return cached; }
            List<SpawnEntry> built = BuildCatalog(kind);
            _catalogCache[kind] = built;
            return built;
        }

        /// <summary>某类别的能力状态。</summary>
        public FeatureStatus Status(SpawnKind kind)
        {
            string featureName = "Spawn:" + kind.ToString();
            // Reading the status builds the catalog on first use, because the empty-catalog check
            // below calls GetCatalog.
            FeatureStatus status = _bridge.Probe(featureName, GameBridge.SpawnerTypes, "生成器 / 资源库");
            // 有生成器但目录枚举到空，仍判定为不支持。
            // (A new status, so the bridge's cached status for the capability stays as probed.)
            if (GetCatalog(kind).Count == 0 && status.Supported)
            {
                status = new FeatureStatus { Supported = false };
                status.Reason = "已找到生成器类型，但未能枚举到可生成条目（成员名需本机核对）。";
            }
            return status;
        }

        private List<SpawnEntry> BuildCatalog(SpawnKind kind)
        {
            List<SpawnEntry> list = new List<SpawnEntry>();
            // The same spawner type is used for every kind; only the member names differ.
            Type spawnerType = GameReflector.FindType(GameBridge.SpawnerTypes);
            if (spawnerType == null)
            {
                Log.Warn($"[生成] 未找到生成器类型，{kind} 目录为空。");
                return list;
            }
            // 先取生成器类的静态字典/列表候选成员。
            string[] memberCandidates = ListMembersFor(kind);
            foreach (string member in memberCandidates)
            {
                // A static member is tried first. If it can't be read, the first scene instance of
                // the spawner type is looked up and its instance member of the same name is read
                // instead.
                ReflectResult value = GameReflector.ProbeStaticMember(spawnerType, member);
                if (!value.Success)
                {
                    // 兜底：场景里找单例实例，再取实例成员。
                    object instance = FindSingleton(spawnerType);
                    if (instance != null)
                    {
                        value = GameReflector.ProbeInstanceMember(instance, member);
                    }
                }
                if (!value.Success) { continue; }
                foreach (object element in GameReflector.SafeEnumerable(value.Value))
                {
                    string name = ReadElementName(element);
                    // Elements without a readable name are skipped, because the name becomes the
                    // entry Id used later to look up the prefab.
                    if (string.IsNullOrEmpty(name)) { continue; }
                    SpawnEntry entry = new SpawnEntry
                    {
                        Id = name,
                        DisplayName = name,
                        Kind = kind,
                        Description = "",
                        Supported = true
                    };
                    list.Add(entry);
                    StoreRaw(entry, element);
                }
                // The first candidate member that yields at least one named element ends the
                // search. A member that exists but yields nothing lets the next candidate be
                // tried.
                if (list.Count > 0) { break; }
            }
            if (list.Count == 0)
            {
                Log.Warn($"[生成] {kind} 目录枚举为空：候选成员 {string.Join(" / ", memberCandidates)} 均未命中。");
            }
            return list;
        }

        private static string[] ListMembersFor(SpawnKind kind)
        {
            switch (kind)
            {
                case SpawnKind.Item:
                    return new[] { "items", "Items", "itemPrefabs", "SpawnableItems", "ItemList" };
                case SpawnKind.Valuable:
                    return new[] { "valuables", "Valuables", "valuablePrefabs", "ValuableList" };
                case SpawnKind.Enemy:
                    return new[] { "enemies", "Enemies", "enemyPrefabs", "MonsterPrefabs", "EnemyList" };
                case SpawnKind.Decor:
                    return new[] { "decor", "Decor", "decorItems", "DecorationPrefabs", "DecorList" };
                default:
                    // An unknown kind gets no candidates, so its catalog is empty and the warning
                    // below is logged.
                    return new string[0];
            }
        }

        private static object FindSingleton(Type type)
        {
            Type objectType = GameReflector.FindType(new[] { "UnityEngine.Object", "Object" });
            if (objectType == null) { return null; }
            // Calls Object.FindObjectsOfType(type) by reflection. The first element returned is
            // used, and null means no instance was found.
            ReflectResult found = GameReflector.InvokeStatic(objectType, "FindObjectsOfType", type);
            if (!found.Success) { return null; }
            foreach (object element in GameReflector.SafeEnumerable(found.Value))
            {
                return element;
            }
            return null;
        }

        private static string ReadElementName(object element)
        {
            if (element == null) { return null; }
            GameObject go = element as GameObject;
            // A GameObject's own name is used directly; other objects are probed for a name
            // member.
            if (go != null) { return go.name; }
            ReflectResult name = GameReflector.ProbeInstanceMember(element, "name", "Name", "displayName", "DisplayName", "prefabName");
            if (!name.Success || name.Value == null) { return null; }
            return name.Value.ToString();
        }

        /// <summary>生成一个目录条目，成功返回 true。位置按设置解析；计数钳为 1~20。</summary>
        public (bool ok, string msg) Spawn(SpawnEntry entry, int count, int targetPlayerIndex, SpawnPosition position)
        {
            if (entry == null) { return (false, "生成条目为空。"); }
            if (!entry.Supported) { return (false, "该条目不可用（反射未命中），已置灰。"); }
            // Count is clamped to 1..20, so 0 becomes 1 and 50 becomes 20.
            if (count < 1) { count = 1; }
            if (count > 20) { count = 20; }
            Vector3 resolvedPosition;
            string message;
            // The position is resolved now, so a queued enemy appears where the anchor was at
            // request time, not where it is when the countdown ends.
            if (!TryResolvePosition(position, targetPlayerIndex, out resolvedPosition, out message)) { return (false, message); }
            // 敌人生成走 3s 倒计时。
            if (entry.Kind == SpawnKind.Enemy)
            {
                // The request returns success immediately; the real outcome is only logged when
                // Update runs it.
                _pending.Add(new PendingSpawn(entry, count, resolvedPosition));
                Log.Debug($"[生成] 敌人 “{entry.DisplayName}” 进入 {EnemyCountdownSeconds}s 倒计时。");
                return (true, $"敌人将在 {EnemyCountdownSeconds:0} 秒后生成。");
            }
            return ExecuteSpawn(entry, count, resolvedPosition);
        }

        /// <summary>每帧推进生成倒计时。</summary>
        public void Update(float deltaTime)
        {
            if (_pending.Count == 0) { return; }
            // Walking backwards lets RemoveAt drop finished entries without skipping the next one,
            // and several entries can fire in the same frame.
            for (int i = _pending.Count - 1; i >= 0; i--)
            {
                PendingSpawn pending = _pending[i];
                pending.Remaining -= deltaTime;
                if (pending.Remaining > 0f) { continue; }
                // The entry is removed before spawning, so a failed spawn is logged once and not
                // retried.
                _pending.RemoveAt(i);
                (bool ok, string msg) = ExecuteSpawn(pending.Entry, pending.Count, pending.Position);
                Log.Debug($"[生成] 倒计时结束：{pending.Entry.DisplayName} → {(ok ? "成功" : msg)}");
            }
        }

        private (bool, string) ExecuteSpawn(SpawnEntry entry, int count, Vector3 position)
        {
            object element = ResolvePrefab(entry);
            if (element == null)
            {
                // The prefab lookup only works for entries whose name was stored while a catalog
                // was built in this instance.
                return (false, "未解析到条目 “" + entry.DisplayName + "” 的预制体（需本机核对资源引用）。");
            }
            Type spawnerType = GameReflector.FindType(GameBridge.SpawnerTypes);
            object instance = FindSingleton(spawnerType);
            bool any = false;
            // The spawner method that made the first copy, if one did; the other copies use it too.
            string spawnMethod = null;
            if (instance != null)
            {
                string[] spawnCandidates = { "Spawn", "SpawnItem", "SpawnEnemy", "Place" };
                foreach (string candidate in spawnCandidates)
                {
                    // Each spawner method is called with the prefab and the position, and the
                    // first success stops the search.
                    ReflectResult spawn = GameReflector.InvokeInstance(instance, candidate, element, position);
                    if (spawn.Success)
                    {
                        any = true;
                        spawnMethod = candidate;
                        break;
                    }
                }
            }
            if (!any)
            {
                // 兜底：用 UnityEngine.Object.Instantiate 实例化预制体。
                Type objectType = GameReflector.FindType(new[] { "UnityEngine.Object", "Object" });
                if (objectType != null)
                {
                    // The fallback places one copy with no rotation.
                    ReflectResult instantiate = GameReflector.InvokeStatic(objectType, "Instantiate", element, position, Quaternion.identity);
                    if (instantiate.Success) { any = true; }
                }
            }
            if (!any)
            {
                return (false, "生成失败：未找到可用生成入口（成员名需本机核对）。");
            }
            // Copies after the first are made the way the first was: with the same spawner method,
            // else with Instantiate. The message counts the copies that were really made.
            int made = 1;
            for (int i = 1; i < count; i++)
            {
                Type objectType = GameReflector.FindType(new[] { "UnityEngine.Object", "Object" });
                ReflectResult copy = spawnMethod != null
                    ? GameReflector.InvokeInstance(instance, spawnMethod, element, position)
                    : GameReflector.InvokeStatic(objectType, "Instantiate", element, position, Quaternion.identity);
                if (copy.Success) { made++; }
            }
            return (true, $"已生成 {made} 个 {entry.DisplayName}。");
        }

        private void StoreRaw(SpawnEntry entry, object element)
        {
            if (entry == null || element == null) { return; }
            _rawByEntryId[entry.Id] = element;
        }

        private object ResolvePrefab(SpawnEntry entry)
        {
            if (entry == null) { return null; }
            object raw;
            if (_rawByEntryId.TryGetValue(entry.Id, out raw)) { return raw; }
            return null;
        }

        private bool TryResolvePosition(SpawnPosition position, int targetPlayerIndex, out Vector3 result, out string message)
        {
            result = Vector3.zero;
            message = "";
            switch (position)
            {
                case SpawnPosition.LocalPlayer:
                {
                    object localRaw = _bridge.GetLocalPlayerRaw();
                    if (localRaw == null) { message = "未找到本地玩家，无法确定落点。"; return false; }
                    result = ReadPosition(localRaw);
                    return true;
                }
                case SpawnPosition.TargetPlayer:
                {
                    // The target index is checked against a fresh enumeration, not the snapshot
                    // list PlayerManager keeps. It only picks the same player if the enumeration
                    // order is unchanged.
                    List<object> players = _bridge.EnumeratePlayers();
                    if (targetPlayerIndex < 0 || targetPlayerIndex >= players.Count) { message = "目标玩家索引无效。"; return false; }
                    result = ReadPosition(players[targetPlayerIndex]);
                    return true;
                }
                case SpawnPosition.Random:
                {
                    object localRaw = _bridge.GetLocalPlayerRaw();
                    Vector3 anchor = localRaw != null ? ReadPosition(localRaw) : Vector3.zero;
                    // A random point within 3 units in any direction, up and down included, around
                    // the local player, or around the world origin when there is no local player.
                    result = anchor + UnityEngine.Random.insideUnitSphere * 3f;
                    return true;
                }
                case SpawnPosition.Truck:
                {
                    // The first active object whose name matches is used, with names tried in
                    // order.
                    Transform truck = FindNamedTransform(new[] { "Truck", "Van", "PickupTruck" });
                    if (truck == null) { message = "未定位到卡车落点。"; return false; }
                    result = truck.position;
                    return true;
                }
                case SpawnPosition.Extraction:
                {
                    Transform extraction = FindExtractionTransform();
                    if (extraction == null) { message = "未定位到撤离点落点。"; return false; }
                    result = extraction.position;
                    return true;
                }
                default:
                    message = "未知落点类型。";
                    return false;
            }
        }

        private static Vector3 ReadPosition(object player)
        {
            ReflectResult t = GameReflector.TryGetInstanceProp(player, "transform");
            if (t.Success)
            {
                Transform transform = t.Value as Transform;
                if (transform != null) { return transform.position; }
            }
            // A player without a readable Transform gives the world origin, which callers accept
            // as a valid position.
            return Vector3.zero;
        }

        private static Transform FindNamedTransform(string[] names)
        {
            foreach (string candidate in names)
            {
                try
                {
                    GameObject found = GameObject.Find(candidate);
                    if (found != null) { return found.transform; }
                }
                catch (Exception ex)
                {
                    Log.Warn($"[生成] 查找对象 {candidate} 异常：{ex.Message}");
                }
            }
            return null;
        }

        private static Transform FindExtractionTransform()
        {
            Type type = GameReflector.FindType(GameBridge.ExtractionTypes);
            if (type != null)
            {
                Type objectType = GameReflector.FindType(new[] { "UnityEngine.Object", "Object" });
                if (objectType != null)
                {
                    ReflectResult found = GameReflector.InvokeStatic(objectType, "FindObjectsOfType", type);
                    if (found.Success)
                    {
                        foreach (object element in GameReflector.SafeEnumerable(found.Value))
                        {
                            // The first extraction object with a Transform wins; if there is none,
                            // object names are tried.
                            ReflectResult t = GameReflector.TryGetInstanceProp(element, "transform");
                            if (t.Success)
                            {
                                Transform transform = t.Value as Transform;
                                if (transform != null) { return transform; }
                            }
                        }
                    }
                }
            }
            return FindNamedTransform(new[] { "ExtractionPoint", "ExitPoint", "Extraction" });
        }

        /// <summary>等待倒计时结束的生成请求。</summary>
        private sealed class PendingSpawn
        {
            public SpawnEntry Entry;
            public int Count;
            public Vector3 Position;
            /// <summary>
            /// Counts down in place from Update. Because PendingSpawn is a class, the decrement
            /// changes the object stored in the list.
            /// </summary>
            public float Remaining;

            public PendingSpawn(SpawnEntry entry, int count, Vector3 position)
            {
                Entry = entry;
                Count = count;
                Position = position;
                Remaining = EnemyCountdownSeconds;
            }
        }
    }
}
