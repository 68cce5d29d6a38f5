/*
 * Reads the session's players through the game bridge into numbered snapshots, then runs host
 * actions on one of them by its snapshot index. GetPlayers must run first, because every action
 * looks up its index in the list that call stored, not in a fresh enumeration. Each action tries a
 * series of candidate method names by reflection and stops at the first that succeeds. If none
 * succeeds, heal, damage and kill fall back to writing a health member directly, while the moves
 * set the player Transform's position. Every action returns a success flag with a message for the
 * caller to show.
 */
using System;
using System.Collections.Generic;
using RepoManagerMod.Core;
using UnityEngine;

namespace RepoManagerMod.Modules
{
    /// <summary>
    /// 玩家管理模块：枚举本局玩家并按索引执行操作。
    /// 所有操作优先调用反射候选方法，未命中则回退为直接写血量成员或设置位置。
    /// </summary>
    public sealed class PlayerManager
    {
        private readonly GameBridge _bridge;
        /// <summary>
        /// Snapshot list from the latest GetPlayers call, which the actions' indices point into. It
        /// starts empty, so every action fails until players have been listed once.
        /// </summary>
        private List<PlayerSnapshot> _lastSnapshots = new List<PlayerSnapshot>();

        public FeatureStatus Status
        {
            get { return _bridge.Probe("Players", GameBridge.PlayerControllerTypes, "玩家控制器"); }
        }

        /// <summary>
        /// Counts the cached snapshots, so it stays 0 until GetPlayers has run and doesn't follow
        /// players joining or leaving until the next call.
        /// </summary>
        public int Count { get { return _lastSnapshots.Count; } }

        internal PlayerManager(GameBridge bridge)
        {
            _bridge = bridge;
        }

        public List<PlayerSnapshot> GetPlayers()
        {
            // Each call replaces the cache wholesale. A snapshot's Id is simply its position in
            // this enumeration, so it can change between calls when the enumeration order changes.
            List<object> raws = _bridge.EnumeratePlayers();
            List<PlayerSnapshot> snapshots = new List<PlayerSnapshot>(raws.Count);
            for (int i = 0; i < raws.Count; i++)
            {
                snapshots.Add(BuildSnapshot(i, raws[i]));
            }
            _lastSnapshots = snapshots;
            return snapshots;
        }

        private PlayerSnapshot BuildSnapshot(int index, object raw)
        {
            PlayerSnapshot snapshot = new PlayerSnapshot
            {
                Id = index,
                Raw = raw,
                Name = ReadName(raw),
                IsLocal = GameBridge.ReadFlag(raw, "IsLocal", "isLocalPlayer", "localPlayer", "IsLocalPlayer"),
                IsHost = GameBridge.ReadFlag(raw, "IsHost", "isHost", "IsMasterClient"),
                IsDead = GameBridge.ReadFlag(raw, "IsDead", "isDead", "dead", "IsDeadPlayer")
            };
            // A value of 0 here counts as not found, so a player whose own member reads 0 also
            // takes the health component's value when there is one.
            int health = GameBridge.ReadInt(raw, "health", "currentHealth", "Health");
            int maxHealth = GameBridge.ReadInt(raw, "maxHealth", "MaxHealth", "healthMax");
            // 部分实现把血量挂在 health 组件上，尝试读取组件。
            object healthComponent = GetHealthComponent(raw);
            if (healthComponent != null)
            {
                if (health == 0) { health = GameBridge.ReadInt(healthComponent, "health", "currentHealth", "Health"); }
                if (maxHealth == 0) { maxHealth = GameBridge.ReadInt(healthComponent, "maxHealth", "MaxHealth", "healthMax"); }
            }
            snapshot.Health = health;
            // A missing or non-positive maximum becomes 100. For example, a player object with no
            // health members whose component reports health 40 and no maximum yields Health 40 and
            // MaxHealth 100.
            snapshot.MaxHealth = maxHealth <= 0 ? 100 : maxHealth;
            return snapshot;
        }

        private static string ReadName(object raw)
        {
            ReflectResult result = GameReflector.ProbeInstanceMember(raw,
                "playerName", "nickName", "username", "Name", "DisplayName", "name");
            if (result.Success && result.Value != null) { return result.Value.ToString(); }
            // "?" is used when none of the name members can be read or the value read is null.
            return "?";
        }

        internal static object GetHealthComponent(object raw)
        {
            // Returns what the first matching member holds, or null when none match or it holds a
            // plain number (the health value itself). Callers use that value as the target for
            // health writes and use the player object itself when it is null.
            ReflectResult result = GameReflector.ProbeInstanceMember(raw, "playerHealth", "health", "Health", "healthComponent");
            if (!result.Success || result.Value is IConvertible) { return null; }
            return result.Value;
        }

        private bool TryGetRaw(int index, out object raw, out string message)
        {
            raw = null;
            // The bounds check is against the cached snapshots, not the live player list, so a
            // player who has left is still addressed by their old index until GetPlayers runs
            // again.
            if (index < 0 || index >= _lastSnapshots.Count)
            {
                message = "玩家索引无效（列表可能已刷新，请重新选择）。";
                return false;
            }
            PlayerSnapshot snapshot = _lastSnapshots[index];
            if (snapshot == null || snapshot.Raw == null)
            {
                message = "该玩家原始对象缺失，无法执行操作。";
                return false;
            }
            raw = snapshot.Raw;
            message = "";
            return true;
        }

        /// <summary>把生命值写回最大值（治疗）。</summary>
        public (bool, string) Heal(int index)
        {
            object raw;
            string message;
            if (!TryGetRaw(index, out raw, out message)) { return (false, message); }
            // Candidates are called on the player object with no arguments, and the first success
            // ends the search. "Revive" is in the list, so on a player lacking the heal names the
            // revive method can run instead.
            string[] healCandidates = { "Heal", "FullHeal", "RestoreHealth", "Revive" };
            foreach (string candidate in healCandidates)
            {
                ReflectResult invoked = GameReflector.InvokeInstance(raw, candidate);
                if (invoked.Success)
                {
                    Log.Debug($"[玩家] 调用 {candidate} 成功（索引 {index}）。");
                    return (true, "已治疗。");
                }
            }
            // 兜底：把血量写回最大值。
            object target = GetHealthComponent(raw) ?? raw;
            // The maximum is read from the player, else from its health component, as the snapshot
            // reads it.
            int max = GameBridge.ReadInt(raw, "maxHealth", "MaxHealth", "healthMax");
            if (max <= 0) { max = GameBridge.ReadInt(target, "maxHealth", "MaxHealth", "healthMax"); }
            if (max <= 0) { max = 100; }
            ReflectResult set = GameReflector.SetInstanceProp(target, "health", max);
            if (!set.Success) { set = GameReflector.SetInstanceProp(target, "currentHealth", max); }
            if (!set.Success) { set = GameReflector.SetInstanceProp(target, "Health", max); }
            // Reason comes from the last attempted write, the "Health" one.
            if (!set.Success) { return (false, "治疗失败：未找到可调用的治疗方法或血量字段。" + set.Reason); }
            return (true, "已把血量写回最大值。");
        }

        /// <summary>造成伤害。</summary>
        public (bool, string) Damage(int index, int amount)
        {
            object raw;
            string message;
            if (!TryGetRaw(index, out raw, out message)) { return (false, message); }
            // Amount is checked after the index, so an invalid index reports the index error even
            // when the amount is 0.
            if (amount <= 0) { return (false, "伤害数值必须大于 0。"); }
            string[] damageCandidates = { "TakeDamage", "Damage", "ApplyDamage", "Hit" };
            // Unlike Heal and Kill, damage methods are called on the health component when one
            // exists, with the amount as the only argument.
            object target = GetHealthComponent(raw) ?? raw;
            foreach (string candidate in damageCandidates)
            {
                ReflectResult invoked = GameReflector.InvokeInstance(target, candidate, amount);
                if (invoked.Success) { return (true, $"已造成 {amount} 点伤害。"); }
            }
            // The fallback subtracts and clamps at 0: health 30 with amount 50 writes 0, and
            // health 80 with amount 25 writes 55. Only "health" and "currentHealth" are tried
            // here.
            int current = GameBridge.ReadInt(target, "health", "currentHealth", "Health");
            ReflectResult set = GameReflector.SetInstanceProp(target, "health", Mathf.Max(0, current - amount));
            if (!set.Success) { set = GameReflector.SetInstanceProp(target, "currentHealth", Mathf.Max(0, current - amount)); }
            if (!set.Success) { return (false, "伤害失败：未找到伤害方法或血量字段。" + set.Reason); }
            return (true, "已直接扣减血量。");
        }

        /// <summary>击杀（血量归零）。</summary>
        public (bool, string) Kill(int index)
        {
            object raw;
            string message;
            if (!TryGetRaw(index, out raw, out message)) { return (false, message); }
            string[] killCandidates = { "Kill", "Die", "KillPlayer" };
            foreach (string candidate in killCandidates)
            {
                ReflectResult invoked = GameReflector.InvokeInstance(raw, candidate);
                if (invoked.Success) { return (true, "已击杀。"); }
            }
            // Zero is written to the component when there is one, else to the player object,
            // trying "health" then "currentHealth".
            object target = GetHealthComponent(raw) ?? raw;
            ReflectResult set = GameReflector.SetInstanceProp(target, "health", 0);
            if (!set.Success) { set = GameReflector.SetInstanceProp(target, "currentHealth", 0); }
            if (!set.Success) { return (false, "击杀失败：未找到死亡方法或血量字段。" + set.Reason); }
            return (true, "已把血量归零。");
        }

        /// <summary>复活。</summary>
        public (bool, string) Revive(int index)
        {
            object raw;
            string message;
            if (!TryGetRaw(index, out raw, out message)) { return (false, message); }
            string[] reviveCandidates = { "Revive", "Respawn", "RevivePlayer", "RespawnPlayer" };
            foreach (string candidate in reviveCandidates)
            {
                ReflectResult invoked = GameReflector.InvokeInstance(raw, candidate);
                if (invoked.Success) { return (true, "已请求复活。"); }
            }
            // Revive has no direct-write fallback, so it fails whenever no candidate method
            // succeeds.
            return (false, "复活失败：未找到复活方法（可能仅主机可用或方法名已变更）。");
        }

        /// <summary>传送该玩家到本地玩家身边。</summary>
        public (bool, string) TeleportTargetToLocal(int index)
        {
            object raw;
            string message;
            if (!TryGetRaw(index, out raw, out message)) { return (false, message); }
            // Both players need a readable Transform. The target is placed at the local player's
            // exact position, with no offset.
            object localRaw = _bridge.GetLocalPlayerRaw();
            if (localRaw == null) { return (false, "未找到本地玩家。"); }
            Transform targetTransform = GetTransform(raw);
            Transform localTransform = GetTransform(localRaw);
            if (targetTransform == null || localTransform == null) { return (false, "传送失败：未取到玩家 Transform。"); }
            return TrySetPosition(targetTransform, localTransform.position, "目标已传送到你身边。");
        }

        /// <summary>传送本地玩家到该玩家身边。</summary>
        public (bool, string) TeleportLocalToTarget(int index)
        {
            object raw;
            string message;
            if (!TryGetRaw(index, out raw, out message)) { return (false, message); }
            object localRaw = _bridge.GetLocalPlayerRaw();
            if (localRaw == null) { return (false, "未找到本地玩家。"); }
            Transform targetTransform = GetTransform(raw);
            Transform localTransform = GetTransform(localRaw);
            if (targetTransform == null || localTransform == null) { return (false, "传送失败：未取到玩家 Transform。"); }
            // Mirror of TeleportTargetToLocal: here the local player's Transform moves onto the
            // target's position.
            return TrySetPosition(localTransform, targetTransform.position, "你已传送到目标身边。");
        }

        /// <summary>把该玩家送到卡车。</summary>
        public (bool, string) SendToTruck(int index)
        {
            object raw;
            string message;
            if (!TryGetRaw(index, out raw, out message)) { return (false, message); }
            // Candidates are tried in order, and the first active scene object with that name
            // wins.
            Transform truck = FindNamedObject(new[] { "Truck", "Van", "PickupTruck", "SpawnTruck" });
            if (truck == null) { return (false, "未定位到卡车位置（候选名未命中）。"); }
            Transform target = GetTransform(raw);
            if (target == null) { return (false, "传送失败：未取到玩家 Transform。"); }
            return TrySetPosition(target, truck.position, "目标已送到卡车。");
        }

        /// <summary>把该玩家送到撤离点。</summary>
        public (bool, string) SendToExtraction(int index)
        {
            object raw;
            string message;
            if (!TryGetRaw(index, out raw, out message)) { return (false, message); }
            // The search prefers objects of the extraction types and only then falls back to
            // object names.
            Transform extraction = FindExtractionPoint();
            if (extraction == null) { return (false, "未定位到撤离点（候选名未命中）。"); }
            Transform target = GetTransform(raw);
            if (target == null) { return (false, "传送失败：未取到玩家 Transform。"); }
            return TrySetPosition(target, extraction.position, "目标已送到撤离点。");
        }

        private static Transform GetTransform(object player)
        {
            // Reads the "transform" member by reflection and returns null when it is missing or
            // isn't a Transform.
            ReflectResult result = GameReflector.TryGetInstanceProp(player, "transform");
            if (!result.Success) { return null; }
            return result.Value as Transform;
        }

        private static (bool, string) TrySetPosition(Transform transform, Vector3 position, string okMessage)
        {
            if (transform == null) { return (false, "Transform 为空。"); }
            try
            {
                // Only the Transform's position is set. Any exception is logged and turned into a
                // failed result instead of reaching the caller.
                transform.position = position;
                return (true, okMessage);
            }
            catch (Exception ex)
            {
                Log.Error("[玩家] 设置位置异常", ex);
                return (false, "传送失败：设置位置抛异常。");
            }
        }

        private static Transform FindNamedObject(string[] nameCandidates)
        {
            foreach (string candidate in nameCandidates)
            {
                try
                {
                    // GameObject.Find only returns active objects. An exception for one name is
                    // logged, and the search goes on with the next name.
                    GameObject found = GameObject.Find(candidate);
                    if (found != null) { return found.transform; }
                }
                catch (Exception ex)
                {
                    Log.Warn($"[玩家] 查找对象 {candidate} 异常：{ex.Message}");
                }
            }
            return null;
        }

        private static Transform FindExtractionPoint()
        {
            // 优先按反射类型 FindObjectsOfType，兜底按候选对象名查找。
            Type type = GameReflector.FindType(GameBridge.ExtractionTypes);
            if (type != null)
            {
                Type objectType = GameReflector.FindType(new[] { "UnityEngine.Object", "Object" });
                if (objectType != null)
                {
                    // Calls Object.FindObjectsOfType(type) by reflection and takes the first
                    // result that has a Transform. An empty result, or one without transforms,
                    // drops to the name search.
                    ReflectResult found = GameReflector.InvokeStatic(objectType, "FindObjectsOfType", type);
                    if (found.Success)
                    {
                        foreach (object element in GameReflector.SafeEnumerable(found.Value))
                        {
                            Transform t = GetTransform(element);
                            if (t != null) { return t; }
                        }
                    }
                }
            }
            return FindNamedObject(new[] { "ExtractionPoint", "ExitPoint", "Extraction" });
        }
    }
}
