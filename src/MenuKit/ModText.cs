/*
 * Gives display text in Chinese for add-on names, config sections, option names and descriptions,
 * and falls back to the original text when there is no match. Every table compares keys ordinal
 * and case-insensitive. Names and descriptions are whole-string lookups only. Sections and option
 * names fall back further to a word-by-word pass that splits on spaces and underscores, translates
 * known words and keeps unknown words as they are. Text that already contains a CJK ideograph is
 * passed through untouched, so strings that are already translated are never processed again.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RepoManagerMod.MenuKit;

internal static class ModText
{
    /// <summary>
    /// Keyed by plugin GUID. An add-on that is not listed keeps the caller's fallback name.
    /// </summary>
    private static readonly Dictionary<string, string> ModNames =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["com.github.zehsteam.ExtractionPointConfirmButton"] = "提取点确认按钮",
        ["com.repo.kr.ShowMoreLobbyPlayers"] = "大厅玩家列表增强",
        ["com.REPO.XiaoHai.TrashBox"] = "垃圾箱",
        ["com.reponoorblimit.host"] = "无珠子上限",
        ["com.yanyan.repo.shopkeepermood"] = "店主打折机",
        ["DarkSpider90.ExtraInventorySlots"] = "额外背包槽位",
        ["denis.repo.denisui"] = "Denis UI",
        ["hyuwi.repolightsmod"] = "REPO 灯光增强",
        ["instantrevive.mod"] = "立即复活",
        ["Jettcodey.MoreShopItems"] = "更多商店物品",
        ["McHorse.ThrowableItems"] = "可投掷物品",
        ["Minimap"] = "小地图",
        ["nickklmao.repoconfig"] = "REPOConfig 前置",
        ["nilaier.alwaysvisiblenametags"] = "昵称常显",
        ["Omeron.EnergyCrystalPlus"] = "能量晶体 Plus",
        ["OrigamiCoder.ReturnToLobby"] = "返回大厅",
        ["REPOJP.EnemyOrbMerge"] = "敌人珠子融合",
        ["REPOLib"] = "REPOLib 前置",
        ["REPO_ShowEnemyHealth"] = "敌人血量显示",
        ["se.repotogether.moreplayers"] = "更多玩家",
        ["soundedsquash.clearui"] = "清晰 UI",
        ["wzk.lingxi.plugin.enemylocation"] = "敌人位置显示",
        ["belraVel.AdminMenuPlus"] = "管理员菜单 Plus",
        ["belraVel.CartReclaimPlus"] = "购物车回收",
        ["belraVel.ChineseInputPlus"] = "中文输入增强",
        ["belraVel.CoinBroadcast"] = "服饰币广播",
        ["belraVel.CosmeticBoxPlus"] = "服装盒子 Plus",
        ["belraVel.CrouchHeal"] = "下蹲回血",
        ["belraVel.DefibCharge"] = "可充电除颤仪",
        ["belraVel.ForceJoinPlus"] = "强制加入 Plus",
        ["belraVel.HeadmanPlus"] = "猎头者强化 Plus",
        ["belraVel.HostRelay"] = "主机接力",
        ["belraVel.HuntsmanPlus"] = "猎人强化 Plus",
        ["belraVel.ItemGuard"] = "贵重物品保护",
        ["belraVel.KeepGear"] = "死亡保留装备",
        ["belraVel.LobbyBoard"] = "大厅留言板",
        ["belraVel.LobbyBrowser"] = "公开大厅浏览器",
        ["belraVel.ModTranslator"] = "模组翻译",
        ["belraVel.PerformancePlus"] = "性能优化 Plus",
        ["belraVel.RepoTimeoutGuard"] = "客户端超时保护",
        ["belraVel.RunCharge"] = "跑步充电",
        ["belraVel.ScanPulse"] = "扫描脉冲",
        ["belraVel.SprintRecharge"] = "冲刺恢复体力",
        ["belraVel.StarLinkLateJoin"] = "中途加入-星链",
        ["belraVel.StarOrbitLateJoin"] = "中途加入-星轨",
        ["belraVel.SuperManager"] = "超级管理器",
        ["belraVel.SyncUpgradesPlus"] = "同步升级 Plus",
        ["belraVel.TokenFastUse"] = "代币快速使用",
        ["belraVel.TruckArmoryPlus"] = "卡车军械架",
        ["belraVel.TruckHeal"] = "卡车内回血",
        ["belraVel.TruckShrinker"] = "提取点缩小改良",
        ["belraVel.UltimateRevive"] = "原地复活",
        ["belraVel.ValuableUncap"] = "贵重物品无上限",
        ["belraVel.VoidGuard"] = "虚空保护",
        ["zichen.savekeeper"] = "存档保护",
        ["cn_xc.LateJoinSimple"] = "简单中途加入",
    };

    /// <summary>
    /// Matched against the whole section header exactly as written in a config, including prefixes
    /// such as "A." or "1.", so "1. General" and "General" need separate entries.
    /// </summary>
    private static readonly Dictionary<string, string> Sections =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["General"] = "通用",
        ["Advanced"] = "高级",
        ["Controls"] = "控制",
        ["Settings"] = "设置",
        ["Debug"] = "调试",
        ["Effect"] = "效果",
        ["Lobby"] = "大厅",
        ["Carts"] = "购物车",
        ["Dimensions"] = "尺寸",
        ["Base Energy Crystal"] = "基础能量晶体",
        ["Developer"] = "开发者",
        ["Multiplayer Scaling"] = "多人缩放",
        ["ShowMoreLobbyPlayers"] = "大厅玩家列表",
        ["CosmeticCoins"] = "外观币",
        ["Diagnostics"] = "诊断",
        ["Localization"] = "本地化",
        ["Menu"] = "菜单",
        ["A.Mod Info"] = "模组信息",
        ["B.Global Settings"] = "全局设置",
        ["C.Save Slots"] = "存档槽位",
        ["1. General"] = "通用",
        ["2. Living Player Nameplate Scaling"] = "存活玩家昵称缩放",
        ["3. Death Head Nameplates"] = "死亡头颅昵称",
    };

    /// <summary>
    /// Whole option names. Because TranslateWords splits only on spaces and underscores, a
    /// camelCase name such as "MaxPlayers" can only be translated through an entry here.
    /// </summary>
    private static readonly Dictionary<string, string> Keys =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["Enabled"] = "启用",
        ["Enable"] = "启用",
        ["Disable"] = "禁用",
        ["ExtendedLogging"] = "详细日志",
        ["VerboseLogging"] = "详细日志",
        ["DebugLog"] = "调试日志",
        ["Language"] = "语言",
        ["Theme"] = "主题",
        ["Scale"] = "缩放",
        ["UiScale"] = "界面缩放",
        ["FontSize"] = "字体大小",
        ["Width"] = "宽度",
        ["Height"] = "高度",
        ["MaxPlayers"] = "最大玩家数",
        ["MinPlayers"] = "最小玩家数",
        ["Max"] = "最大",
        ["Min"] = "最小",
        ["Volume"] = "音量",
        ["Speed"] = "速度",
        ["Damage"] = "伤害",
        ["Health"] = "生命值",
        ["Key"] = "按键",
        ["Hotkey"] = "热键",
        ["Shortcut"] = "快捷键",
        ["MenuKey"] = "菜单键",
        ["Mode"] = "模式",
        ["Amount"] = "数量",
        ["Rarity"] = "稀有度",
        ["ColumnMax"] = "最大列数",
        ["ColumnGap"] = "列间距",
        ["LineGap"] = "行间距",
        ["RecoveryRatioMin"] = "回收比例下限",
        ["RecoveryRatioMax"] = "回收比例上限",
        ["RemoveOrbLimit"] = "移除珠子上限",
        ["IgnorePlayerProximity"] = "忽略玩家距离",
        ["MaxOrbsPerLevel"] = "每关最大珠子数",
        ["OrbDropChancePercent"] = "珠子掉落率(%)",
        ["Number Of Slots"] = "槽位数量",
        ["Extra Slot Hotkeys"] = "额外槽位热键",
        ["Numpad Hotkeys"] = "小键盘热键",
        ["Host Protection"] = "主机保护",
        ["Keep Items In Truck"] = "卡车内保留物品",
        ["Keep Lights On"] = "灯光常亮",
        ["Revive With Health"] = "复活后恢复生命",
        ["ThrowKey"] = "投掷按键",
        ["ThrowForce"] = "投掷力度",
        ["HostDeterminesForce"] = "主机决定力度",
        ["Show In Game"] = "游戏内显示",
        ["MergeCheckInterval"] = "融合检测间隔",
        ["MergeArmDelay"] = "融合准备延迟",
        ["PlayNetworkMergeEffect"] = "播放网络融合特效",
        ["PlayInvincibilityElectricityEffect"] = "播放无敌电流特效",
        ["EnableDebug"] = "启用调试",
        ["BaseCrystalCharge"] = "基础晶体电量",
        ["ChargePerPlayer"] = "每名玩家电量",
        ["MaxCrystalCharge"] = "最大晶体电量",
        ["Keyboard Shortcut"] = "键盘快捷键",
        ["MainKey"] = "主键",
        ["ModifierKey"] = "修饰键",
        ["ShowEnemyHealth"] = "显示敌人血量",
        ["HealthShowTimer"] = "血量显示时长",
        ["HealthFontSize"] = "血量字体大小",
        ["HealthFontColor"] = "血量字体颜色",
        ["ShowEnemyDamage"] = "显示敌人伤害",
        ["Chromatic Aberration"] = "色差",
        ["Bloom"] = "泛光",
        ["Lens Distortion"] = "镜头畸变",
        ["ShowMoreLobbyPlayers"] = "大厅玩家列表",
        ["Max Carts In Shop"] = "商店最大购物车数",
        ["Max Cart Purchase Amount"] = "购物车最大购买量",
        ["Max Pocket Carts In Shop"] = "商店最大口袋车数",
        ["Max Pocket Cart Purchase Amount"] = "口袋车最大购买量",
        ["Item Spawn Logs"] = "物品生成日志",
        ["Enable Hint Text"] = "启用提示文字",
        ["Zoom"] = "缩放",
        ["EnableLivingPlayerModifications"] = "启用存活玩家修改",
        ["HideOriginalLivingNameplates"] = "隐藏原版存活昵称",
        ["EnableDeathHeadNameplates"] = "启用死亡头颅昵称",
        ["ShowOwnDeathHeadName"] = "显示自己的死亡头颅名",
        ["Living_ReverseNameScale"] = "存活昵称反向缩放",
        ["EnableHotkey"] = "启用热键",
        ["WriteLanguageTemplate"] = "写入语言模板",
        ["Mod Enable"] = "启用模组",
        ["Save Manager Shortcut"] = "存档管理器快捷键",
        ["Save Keeper Mod Name"] = "存档保护模组名",
        ["Save Keeper Mod Version"] = "存档保护版本",
    };

    private static readonly Dictionary<string, string> Exact =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Keyed by "guid|section|key". All three parts must match (case aside) for a description to be
    /// replaced.
    /// </summary>
    private static readonly Dictionary<string, string> Descriptions =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["com.github.zehsteam.ExtractionPointConfirmButton|General|ExtendedLogging"] = "输出更详细的提取点确认日志。",
        ["com.repo.kr.ShowMoreLobbyPlayers|ShowMoreLobbyPlayers|ColumnMax"] = "大厅玩家列表最多显示多少列。",
        ["com.repo.kr.ShowMoreLobbyPlayers|ShowMoreLobbyPlayers|Scale"] = "大厅玩家列表的整体缩放。",
        ["REPOLib|General|ExtendedLogging"] = "输出 REPOLib 的详细调试日志。",
        ["REPOLib|General|DeveloperMode"] = "启用 REPOLib 开发者模式。",
        ["REPO_ShowEnemyHealth|General|ShowEnemyHealth"] = "在敌人头顶显示血量。",
        ["REPO_ShowEnemyHealth|General|HealthShowTimer"] = "血量条显示的持续时间。",
        ["Minimap|General|Enable Hint Text"] = "小地图上显示操作提示。",
    };

    /// <summary>
    /// Single-word fallback used by TranslateWords. "The" maps to an empty string, so it counts as
    /// translated but adds nothing to the output.
    /// </summary>
    private static readonly Dictionary<string, string> Words =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["Enable"] = "启用",
        ["Enabled"] = "启用",
        ["Disable"] = "禁用",
        ["Disabled"] = "禁用",
        ["Max"] = "最大",
        ["Min"] = "最小",
        ["Maximum"] = "最大",
        ["Minimum"] = "最小",
        ["Player"] = "玩家",
        ["Players"] = "玩家",
        ["Host"] = "主机",
        ["Client"] = "客户端",
        ["Shop"] = "商店",
        ["Item"] = "物品",
        ["Items"] = "物品",
        ["Enemy"] = "敌人",
        ["Enemies"] = "敌人",
        ["Health"] = "生命",
        ["Damage"] = "伤害",
        ["Speed"] = "速度",
        ["Time"] = "时间",
        ["Timer"] = "计时",
        ["Delay"] = "延迟",
        ["Cooldown"] = "冷却",
        ["Size"] = "大小",
        ["Scale"] = "缩放",
        ["Width"] = "宽度",
        ["Height"] = "高度",
        ["Key"] = "按键",
        ["Keys"] = "按键",
        ["Hotkey"] = "热键",
        ["Shortcut"] = "快捷键",
        ["Mode"] = "模式",
        ["Language"] = "语言",
        ["Log"] = "日志",
        ["Logs"] = "日志",
        ["Debug"] = "调试",
        ["Verbose"] = "详细",
        ["Amount"] = "数量",
        ["Count"] = "数量",
        ["Rate"] = "比率",
        ["Ratio"] = "比例",
        ["Chance"] = "概率",
        ["Percent"] = "百分比",
        ["Sound"] = "音效",
        ["Volume"] = "音量",
        ["Camera"] = "相机",
        ["Map"] = "地图",
        ["Lobby"] = "大厅",
        ["Room"] = "房间",
        ["Cart"] = "购物车",
        ["Carts"] = "购物车",
        ["Slot"] = "槽位",
        ["Slots"] = "槽位",
        ["Inventory"] = "背包",
        ["Truck"] = "卡车",
        ["Revive"] = "复活",
        ["Death"] = "死亡",
        ["Spawn"] = "生成",
        ["Force"] = "力度",
        ["Show"] = "显示",
        ["Hide"] = "隐藏",
        ["Ignore"] = "忽略",
        ["Keep"] = "保留",
        ["Remove"] = "移除",
        ["Limit"] = "上限",
        ["Per"] = "每",
        ["In"] = "在",
        ["Of"] = "的",
        ["The"] = "",
        ["And"] = "和",
        ["On"] = "开启",
        ["Off"] = "关闭",
    };

    /// <summary>
    /// A null GUID is looked up as an empty string, which no entry matches, so the fallback comes
    /// back.
    /// </summary>
    internal static string ModName(string guid, string fallback)
    {
        return ModNames.TryGetValue(guid ?? "", out string v) ? v : fallback;
    }

    /// <summary>
    /// An empty or null section gives the same text that "General" maps to. Otherwise an exact
    /// table match is used, and failing that the word-by-word fallback.
    /// </summary>
    internal static string Section(string guid, string section)
    {
        if (string.IsNullOrEmpty(section)) return "通用";
        if (Sections.TryGetValue(section, out string v)) return v;
        return TranslateWords(section);
    }

    /// <summary>
    /// Null or empty keys and keys that already contain Chinese are returned as they are. Otherwise
    /// the order is: a per-option entry keyed by the composite string, then the plain key table,
    /// then word-by-word translation.
    /// </summary>
    internal static string Key(string guid, string section, string key)
    {
        if (string.IsNullOrEmpty(key)) return key;
        if (HasChinese(key)) return key;
        // A null guid or section becomes an empty segment in the concatenation, so the composite
        // key still forms without throwing.
        string optionKey = guid + "|" + section + "|" + key;
        if (Exact.TryGetValue(optionKey, out string v)) return v;
        if (Keys.TryGetValue(key, out string keyName)) return keyName;
        return TranslateWords(key);
    }

    /// <summary>
    /// An empty or null source description always gives "", even if the table has an entry for this
    /// option. A source description that already contains Chinese wins over the table.
    /// </summary>
    internal static string Description(string guid, string section, string key, string fallback)
    {
        if (string.IsNullOrEmpty(fallback)) return "";
        if (HasChinese(fallback)) return fallback;
        string optionKey = guid + "|" + section + "|" + key;
        return Descriptions.TryGetValue(optionKey, out string v) ? v : fallback;
    }

    /// <summary>
    /// Translates token by token and keeps the original text unless at least one token was found in
    /// Words. For example, "Max_Orb_Count" gives "最大 Orb 数量" (two tokens translated), while
    /// "Orb_Drop" has none and comes back with its underscores intact.
    /// </summary>
    private static string TranslateWords(string text)
    {
        if (string.IsNullOrEmpty(text) || HasChinese(text)) return text;
        // Splitting on spaces only after replacing underscores with spaces, and dropping empty
        // entries, means runs such as "a__b" or double spaces do not produce empty tokens.
        string[] parts = text.Replace('_', ' ').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var sb = new StringBuilder();
        int translated = 0;
        foreach (string p in parts)
        {
            if (Words.TryGetValue(p, out string w))
            {
                // Empty translations are skipped so that no stray separator is added, but they
                // still count. So input made only of "The" returns "", not the input.
                if (w.Length > 0)
                {
                    if (sb.Length > 0) sb.Append(' ');
                    sb.Append(w);
                }
                translated++;
            }
            else
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(p);
            }
        }
        // Output tokens are always joined with single spaces, so the original spacing and
        // underscores are lost whenever any word was translated.
        return translated > 0 ? sb.ToString() : text;
    }

    /// <summary>
    /// Checks for any character in the CJK Unified Ideographs block. Kana, Hangul and full-width
    /// punctuation are not counted, so text made only of those is still translated.
    /// </summary>
    private static bool HasChinese(string s)
    {
        foreach (char c in s)
        {
            if (c >= 0x4E00 && c <= 0x9FFF) return true;
        }
        return false;
    }
}
