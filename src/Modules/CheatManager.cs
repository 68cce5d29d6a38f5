/*
 * The local cheat toggles the cheats tab lists: god mode writes the invulnerability members the
 * late-join spawn guard writes, on the local player and its health component; health lock writes
 * the local player's health back to its maximum. Both are renewed by Tick, which the owner must
 * call every frame, so they also reach a local player who appears later. Each state is saved in
 * PluginConfig and read back at construction when RememberToggles is on.
 */
using System.Collections.Generic;
using RepoManagerMod.Core;

namespace RepoManagerMod.Modules
{
    /// <summary>作弊开关的一项：键、名称、说明、当前状态与可用性。</summary>
    public sealed class CheatToggle
    {
        public string Key = "";
        public string Label = "";
        public string Description = "";
        public bool On;
        public FeatureStatus Status;
    }

    /// <summary>
    /// 本地作弊开关：无敌、锁血。只作用于本地玩家。
    /// </summary>
    public sealed class CheatManager
    {
        public const string GodMode = "GodMode";
        public const string LockHealth = "LockHealth";

        // 与 LateJoinEnhancements 出生保护写入的无敌成员候选一致
        private static readonly string[] InvulnerableMembers = { "godMode", "GodMode", "isInvincible", "invincible", "invulnerable", "noDamage" };

        private readonly GameBridge _bridge;
        private readonly PluginConfig _config;
        private bool _godMode;
        private bool _lockHealth;

        internal CheatManager(GameBridge bridge, PluginConfig config)
        {
            _bridge = bridge;
            _config = config;
            // 开关记忆：开启时恢复上次保存的状态，否则一律从关闭开始。
            _godMode = config.RememberToggles.Value && config.CheatGodMode.Value;
            _lockHealth = config.RememberToggles.Value && config.CheatLockHealth.Value;
        }

        private FeatureStatus Status
        {
            get { return _bridge.Probe("PlayerHealth", GameBridge.PlayerHealthTypes, "玩家血量组件"); }
        }

        public List<CheatToggle> GetToggles()
        {
            FeatureStatus status = Status;
            return new List<CheatToggle>
            {
                new CheatToggle { Key = GodMode, Label = "无敌", Description = "本地玩家不受伤害。", On = _godMode, Status = status },
                new CheatToggle { Key = LockHealth, Label = "锁血", Description = "本地玩家血量保持满值。", On = _lockHealth, Status = status }
            };
        }

        public (bool ok, string message) Set(string key, bool on)
        {
            if (key != GodMode && key != LockHealth) { return (false, "未知的作弊开关。"); }
            if (!Status.Supported) { return (false, Status.Reason); }
            if (key == GodMode) { _godMode = on; _config.CheatGodMode.Value = on; }
            else { _lockHealth = on; _config.CheatLockHealth.Value = on; }

            object local = _bridge.GetLocalPlayerRaw();
            if (local == null) { return (true, on ? "已开启（进入关卡后对本地玩家生效）。" : "已关闭。"); }
            if (key == GodMode && !WriteInvulnerable(local, on))
            {
                return (false, "未找到无敌成员（" + string.Join(" / ", InvulnerableMembers) + "）。");
            }
            Tick();
            return (true, on ? "已开启。" : "已关闭。");
        }

        /// <summary>每帧调用：把开启中的开关续写到本地玩家。</summary>
        public void Tick()
        {
            if (!_godMode && !_lockHealth) { return; }
            object local = _bridge.GetLocalPlayerRaw();
            if (local == null) { return; }
            if (_godMode) { WriteInvulnerable(local, true); }
            if (_lockHealth)
            {
                object target = PlayerManager.GetHealthComponent(local) ?? local;
                int max = GameBridge.ReadInt(target, "maxHealth", "MaxHealth", "healthMax");
                if (max > 0 && !GameReflector.SetInstanceProp(target, "health", max).Success)
                {
                    GameReflector.SetInstanceProp(target, "currentHealth", max);
                }
            }
        }

        /// <summary>Writes every candidate on the player and on its health component; true when any hit.</summary>
        private static bool WriteInvulnerable(object player, bool on)
        {
            bool hit = false;
            foreach (object target in new[] { player, PlayerManager.GetHealthComponent(player) })
            {
                if (target == null) { continue; }
                foreach (string member in InvulnerableMembers)
                {
                    if (GameReflector.SetInstanceProp(target, member, on).Success) { hit = true; }
                }
            }
            return hit;
        }
    }
}
