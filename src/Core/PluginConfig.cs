/*
 * The host panel's own settings, kept in their own file RepoManagerMod.cfg in the BepInEx config
 * folder (the settings tab names that file). The constructor opens the file and binds every entry,
 * so each property is set once an instance exists. Cheat toggle states are stored here as well, and
 * CheatManager reads them back at start when RememberToggles is on.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace RepoManagerMod.Core
{
    /// <summary>
    /// 管理面板自己的配置，独立文件 BepInEx/config/RepoManagerMod.cfg。
    /// 面板、中途加入增强、作弊开关各占一段。
    /// </summary>
    public sealed class PluginConfig
    {
        /// <summary>
        /// Section and key names locate the entries in the file, so renaming any of them leaves
        /// values saved under the old name unread and brings back the default.
        /// </summary>
        private const string SectionPanel = "面板";
        private const string SectionEnh = "中途加入增强";
        private const string SectionCheats = "作弊开关";

        /// <summary>
        /// Every entry property is assigned once, in the constructor; the private setters stop
        /// callers from swapping an entry, but its Value stays writable.
        /// </summary>
        public ConfigEntry<KeyCode> PanelHotkey { get; private set; }
        public ConfigEntry<bool> HostOnly { get; private set; }
        public ConfigEntry<bool> HostOpenToOthers { get; private set; }
        public ConfigEntry<int> FontSize { get; private set; }
        public ConfigEntry<bool> RememberToggles { get; private set; }
        public ConfigEntry<bool> DebugLog { get; private set; }

        public ConfigEntry<bool> EnhSpawnGuard { get; private set; }
        public ConfigEntry<int> EnhSpawnGuardSeconds { get; private set; }
        public ConfigEntry<bool> EnhSpawnGuardTeleport { get; private set; }
        public ConfigEntry<bool> EnhCatchUp { get; private set; }
        public ConfigEntry<int> EnhCatchUpBase { get; private set; }
        public ConfigEntry<int> EnhCatchUpPerLayer { get; private set; }
        public ConfigEntry<bool> EnhBroadcast { get; private set; }
        public ConfigEntry<bool> EnhBroadcastSound { get; private set; }

        /// <summary>
        /// CheatManager writes these when a toggle changes, and reads them back only at its
        /// construction and only while RememberToggles is on.
        /// </summary>
        public ConfigEntry<bool> CheatGodMode { get; private set; }
        public ConfigEntry<bool> CheatLockHealth { get; private set; }

        public PluginConfig()
        {
            // The second argument makes BepInEx save the file as soon as it is created, so the
            // file exists on disk from the first run.
            var file = new ConfigFile(Path.Combine(Paths.ConfigPath, "RepoManagerMod.cfg"), true);

            // Bind returns the value already in the file when the key is there, and otherwise the
            // default given here.
            PanelHotkey = file.Bind(SectionPanel, "面板热键", KeyCode.F8,
                "打开/关闭管理面板的按键（F6 / F7 已给 MenuKit 使用）。");
            HostOnly = file.Bind(SectionPanel, "仅主机可用", true, "关闭后已装模组的其他玩家也能打开面板。");
            HostOpenToOthers = file.Bind(SectionPanel, "主机开放给其他玩家", false, "仅在「仅主机可用」关闭时生效。");
            // The 12~28 range appears only in the description; no acceptable-value range is
            // attached to this entry.
            FontSize = file.Bind(SectionPanel, "字体大小", 14, "面板字号（12~28）。");
            RememberToggles = file.Bind(SectionPanel, "开关记忆持久化", false, "开启后作弊开关状态下次启动自动恢复。");
            DebugLog = file.Bind(SectionPanel, "调试日志", false, "输出反射探测与功能可用性详细日志。");

            EnhSpawnGuard = file.Bind(SectionEnh, "迟到者出生保护", true, "检测到中途加入者后给他短暂无敌。");
            // According to its description, a value of 0 turns the guard off.
            EnhSpawnGuardSeconds = file.Bind(SectionEnh, "出生保护秒数", 10, "无敌持续秒数（0~30，0 = 不保护）。");
            EnhSpawnGuardTeleport = file.Bind(SectionEnh, "出生时传送到队友身边", true, "保护开始时把加入者传到最近的存活队友身旁。");
            // According to the description, the payout is the base plus the per-layer amount times
            // completed layers: with the defaults and three layers done, 100 + 50 × 3 = 250.
            EnhCatchUp = file.Bind(SectionEnh, "迟到追赶补偿", false, "已有进度时补发金钱：基础 + 每层系数 × 已完成层数。");
            EnhCatchUpBase = file.Bind(SectionEnh, "补偿基础金额", 100, "追赶补偿的基础金额。");
            EnhCatchUpPerLayer = file.Bind(SectionEnh, "每层系数", 50, "每完成一层追加的金额。");
            EnhBroadcast = file.Bind(SectionEnh, "加入播报横幅", true, "HUD 顶部提示「XX 中途加入了房间」，并向房间广播。");
            EnhBroadcastSound = file.Bind(SectionEnh, "播报音效", true, "播报时播放加入音效。");

            CheatGodMode = file.Bind(SectionCheats, "无敌", false, "上次保存的「无敌」开关状态（开关记忆开启时恢复）。");
            CheatLockHealth = file.Bind(SectionCheats, "锁血", false, "上次保存的「锁血」开关状态（开关记忆开启时恢复）。");
        }
    }
}
