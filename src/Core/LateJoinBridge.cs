/*
 * Locates a supported late-join plugin in the BepInEx chainloader, finds the ConfigEntry<T> fields
 * on its instance by reflection, and turns them into LateJoinOption snapshots with Chinese labels
 * taken from a fixed catalog. Refresh drives everything in a fixed order: rescan the plugin, then
 * detect competing plugins and whether the target has stepped aside, then read the Photon room.
 * Each step is guarded separately, so one failure never stops the next. Writes go back through the
 * entry's Value property, then the target plugin's own ConfigFile is saved and the option snapshot
 * is re-read. Options are rebuilt on every scan, so objects from an earlier scan are replaced
 * rather than updated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace RepoManagerMod.Core
{
    /// <summary>
    /// 「中途加入」模组桥接层 —— 只接管模组页相关入口，整个核心混入逻辑一行不动。
    ///
    /// 万一以后要剥离这个模块，只需删掉这一个文件 + 面板里「中途加入模组」那一段调用，不会动到核心玩法。
    /// 通过反射直接改对方插件的 ConfigEntry，不依赖对方程序集，不编译引用。
    /// </summary>
    internal sealed class LateJoinBridge
    {
        /// <summary>
        /// Exact GUIDs looked up in the chainloader table; their order in SupportedGuids decides
        /// which one wins when both are loaded.
        /// </summary>
        public const string StarOrbitGuid = "belraVel.StarOrbitLateJoin";
        public const string StarLinkGuid = "belraVel.StarLinkLateJoin";

        // 星轨模组原有的配置分区（写入中文的那一套），这里也一并汉化
        private const string SecGeneral = "常规";
        private const string SecRoom = "房间列表";
        private const string SecRoster = "玩家加入名单";
        private const string SecBehavior = "迟到加入行为";
        private const string SecAdvanced = "高级（谨慎使用）";
        private const string SecDebug = "调试";
        /// <summary>
        /// Section for entries that exist on the plugin but have no catalog item; options here are
        /// always read-only.
        /// </summary>
        private const string SecUnknown = "其他（本版未识别）";

        // 兼容判定要认得的两套协议
        private static readonly string[] SupportedGuids = { StarOrbitGuid, StarLinkGuid };

        // 同类中途加入模组：用 GUID 前缀匹配，新版本同前缀也认得出来
        private static readonly string[] CompetingGuids =
        {
            "modderA.",
            "modderB.",
            "modderC.latejoin",
            "modderD.late",
            "belraVel.LateJoinPlus",
        };

        // 汉化在这里单独做，不改对方 dll
        private static readonly Meta[] Catalog = new[]
        {
            new Meta("Enabled", "启用中途加入模组", "总开关；关闭后中途加入模组不再接管中途加入", SecGeneral),
            new Meta("CompatibilityMode", "兼容其他中途加入模组", "检测到同类模组时自动让位，避免两套 RPC 重复同步", SecGeneral),

            new Meta("PublicRoomPrefixEnabled", "公开房名加前缀", "让公开房间列表能看出主机开了中途加入", SecRoom),
            new Meta("PublicRoomPrefixAutoVersion", "自动跟随模组版本", "前缀里的版本号从 DLL 元数据读取，升级后自动变化", SecRoom),
            new Meta("PublicRoomPrefix", "公开房名前缀", "仅在关闭「自动跟随模组版本」时生效", SecRoom),

            new Meta("ShowPlayerList", "显示玩家加入名单", "关卡/商店右下角的玩家列表", SecRoster),
            new Meta("ShowRoomStatus", "显示版本与房间状态", "名单上方显示版本、公开/私人、开放/关闭、人数", SecRoster),
            new Meta("PlayerListShowJoinStatus", "名单显示加入状态", "标记谁是中途加入的", SecRoster),
            new Meta("PlayerListOnlyLevelShop", "仅关卡与商店显示名单", "卡车/竞技场不显示，减少干扰", SecRoster),
            new Meta("PlayerListMaxPlayers", "名单最大人数", "超出的玩家不显示（0 = 不限制）", SecRoster),
            new Meta("PlayerListNamesPerLine", "每行名字数", "名单排版用", SecRoster),
            new Meta("PlayerListFontSize", "名单字号", "像素值", SecRoster),
            new Meta("PlayerListWidth", "名单宽度", "像素值", SecRoster),
            new Meta("PlayerListHighlightSeconds", "新加入高亮秒数", "新玩家名字高亮时长", SecRoster),

            new Meta("ForceOpenRoom", "强制开放房间", "关卡/商店开始后强制 IsOpen+IsVisible 并解锁 Steam 大厅", SecBehavior),
            new Meta("AllowInTruck", "允许在卡车加入", "", SecBehavior),
            new Meta("AllowInLevel", "允许在关卡加入", "", SecBehavior),
            new Meta("AllowInShop", "允许在商店加入", "", SecBehavior),
            new Meta("AllowInArena", "允许在竞技场加入", "", SecBehavior),
            new Meta("SpawnAtLastPosition", "生成在最后位置", "否则生成在出生点/卡车", SecBehavior),
            new Meta("KillIfPreviouslyDead", "已死亡者再加入仍死亡", "保持死亡状态，不白送一条命", SecBehavior),

            new Meta("ForceReloadOnLateJoin", "强制重载关卡", "有人加入就重载关卡。会造成全员卡顿/掉落物品重置，仅在排查同步问题时使用", SecAdvanced, danger: true),
            new Meta("LockLobbyOnLevelGenerationFailure", "关卡生成失败时锁大厅", "避免新玩家进到半生成的关卡里", SecAdvanced),

            new Meta("ModLogLevel", "日志等级", "None / Error / Warning / Message / Info / Debug / All", SecDebug),
        };

        /// <summary>
        /// Rebuilt on each scan: catalog options first, in catalog order, then unrecognized
        /// entries; Find returns the first key match.
        /// </summary>
        private readonly List<LateJoinOption> _options = new List<LateJoinOption>();
        /// <summary>
        /// Maps field name to the ConfigEntry&lt;T&gt; FieldInfo on the plugin type; keys are
        /// case-sensitive field names, so a renamed field drops out and its catalog option becomes
        /// unsupported.
        /// </summary>
        private readonly Dictionary<string, FieldInfo> _entries = new Dictionary<string, FieldInfo>();

        /// <summary>
        /// Live plugin instance that every entry read and write goes through; null whenever no
        /// plugin or no instance was found.
        /// </summary>
        private object _plugin;
        private Type _pluginType;
        /// <summary>
        /// Unscaled-time deadline; a non-forced Refresh before this moment returns immediately.
        /// </summary>
        private float _nextScan;

        /// <summary>
        /// True only when an instance was found and it exposes at least one ConfigEntry field.
        /// </summary>
        public bool IsInstalled { get; private set; }

        /// <summary>被加载的那个 GUID（目前两套都认）</summary>
        public string ActiveGuid { get; private set; } = "";

        public string DisplayName { get; private set; } = "中途加入模组";
        public string Version { get; private set; } = "";

        /// <summary>未安装时的中文原因，直接显示在面板里</summary>
        public string StatusReason { get; private set; } = "";

        public IReadOnlyList<LateJoinOption> Options => _options;

        /// <summary>
        /// Recomputed by DetectYield on each refresh; true when the target is known, or assumed, to
        /// have stepped aside.
        /// </summary>
        public bool CompatibilityYielded { get; private set; }
        public string YieldReason { get; private set; } = "";
        /// <summary>
        /// Comma-separated GUIDs of detected competitors, or empty when there are none.
        /// </summary>
        public string Competitors { get; private set; } = "";

        // 房间状态
        public string RoomText { get; private set; } = "—";
        /// <summary>
        /// Reset to false and zero at the start of each ReadRoom, so they read as defaults whenever
        /// no room is found.
        /// </summary>
        public bool RoomIsPublic { get; private set; }
        public bool RoomIsOpen { get; private set; }
        public int PlayerCount { get; private set; }
        public int MaxPlayers { get; private set; }

        /// <summary>
        /// Throttled to one scan per 1.5 seconds of unscaled time unless force is set: a call at
        /// 10.0 sets the next allowed scan to 11.5, and calls before then do nothing. Unscaled time
        /// keeps the throttle running even when the game's time scale is zero.
        /// </summary>
        public void Refresh(bool force = false)
        {
            if (!force && Time.unscaledTime < _nextScan) return;
            // The deadline is set before scanning, so a scan that throws still waits out the full
            // interval.
            _nextScan = Time.unscaledTime + 1.5f;

            // ScanPlugin must run before DetectYield, because DetectYield reads the
            // CompatibilityMode option that the scan builds.
            try { ScanPlugin(); }
            catch (Exception ex)
            {
                IsInstalled = false;
                StatusReason = "扫描中途加入模组失败：" + ex.GetType().Name;
                Log.Warn("[中途加入] 扫描异常：" + ex.Message);
            }

            try { DetectYield(); }
            catch (Exception ex) { Log.Debug("[中途加入] 兼容检测异常：" + ex.Message); }

            try { ReadRoom(); }
            catch (Exception ex) { Log.Debug("[中途加入] 房间状态读取异常：" + ex.Message); }
        }

        // ---------------- 插件发现 ----------------

        private void ScanPlugin()
        {
            // Everything is cleared first, so an early return leaves no options from the previous
            // scan.
            _entries.Clear();
            _options.Clear();
            CompatibilityYielded = false;
            YieldReason = "";
            IsInstalled = false;

            BepInEx.PluginInfo info = null;
            ActiveGuid = "";
            // The first supported GUID present wins; a record that exists but is null is skipped.
            foreach (var guid in SupportedGuids)
            {
                if (BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(guid, out var pi) && pi != null)
                {
                    info = pi;
                    ActiveGuid = guid;
                    break;
                }
            }

            // No supported plugin is loaded: all plugin state is reset and only the install hint
            // is shown.
            if (info == null)
            {
                _plugin = null;
                _pluginType = null;
                Version = "";
                DisplayName = "中途加入模组";
                StatusReason = "未检测到「中途加入-星轨」或「中途加入-中途加入模组」。把对应中途加入 dll 放进 BepInEx/plugins/ 后重启游戏即可。";
                return;
            }

            // Falls back to the default Chinese name when metadata or its name is missing or
            // empty.
            DisplayName = info.Metadata != null && !string.IsNullOrEmpty(info.Metadata.Name)
                ? info.Metadata.Name : "中途加入模组";
            Version = info.Metadata != null ? info.Metadata.Version.ToString() : "?";
            _plugin = info.Instance;

            // A chainloader record without an instance leaves IsInstalled false, but the name and
            // version above are still shown.
            if (_plugin == null)
            {
                _pluginType = null;
                StatusReason = "已找到" + DisplayName + "插件记录，但实例为空（插件可能加载失败，看 LogOutput.log）。";
                return;
            }
            _pluginType = _plugin.GetType();
            IsInstalled = true;
            StatusReason = "";

            // 反射收集所有 ConfigEntry<T> 字段（星轨模组把它们存成私有字段并以 PascalCase 命名）
            foreach (var f in _pluginType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                // Only fields whose type is a closed ConfigEntry<T> count; public and non-public
                // instance fields are both searched.
                if (IsConfigEntry(f.FieldType))
                    _entries[f.Name] = f;
            }

            // An instance with no entries is treated as not installed, and no options are built.
            if (_entries.Count == 0)
            {
                IsInstalled = false;
                StatusReason = "中途加入模组实例上没有找到 ConfigEntry 字段（版本差异过大或尚未完成初始化）。";
                return;
            }

            // 已适配的中文项
            foreach (var m in Catalog)
            {
                // Every catalog item yields an option, even when the plugin lacks it, so the panel
                // can show why the item is unavailable.
                var opt = new LateJoinOption
                {
                    Key = m.Key,
                    Label = m.Label,
                    Description = m.Desc,
                    Section = m.Section,
                    Danger = m.Danger,
                };

                // Catalog keys must match field names exactly; a miss marks the option unsupported
                // and names the missing field in Reason.
                if (!_entries.ContainsKey(m.Key))
                {
                    opt.Supported = false;
                    opt.Reason = "当前中途加入模组 v" + Version + " 未提供该配置项（反射未命中字段 " + m.Key + "）。";
                }
                else
                {
                    ReadInto(opt);
                }
                _options.Add(opt);
            }

            // 静默且安全地容纳未适配的项：只读、归到「其他」段
            foreach (var kv in _entries)
            {
                // Skips entries already covered by the catalog loop above, so no key appears
                // twice.
                if (FindMeta(kv.Key) != null) continue;

                var opt = new LateJoinOption
                {
                    Key = kv.Key,
                    Label = kv.Key,
                    Description = "中途加入模组新增配置项（本模组尚未适配中文说明）",
                    Section = SecUnknown,
                    Supported = false,
                    Reason = "只读：未适配的配置项，请直接改中途加入模组自己的 cfg。",
                };
                // The value is still read so it can be displayed; any Kind and value set by
                // ReadInto stay.
                ReadInto(opt);
                // Forced after reading, because a successful ReadInto leaves Supported true; this
                // keeps unrecognized entries from being written through the panel.
                opt.Supported = false;
                // Reassigned because a failed read inside ReadInto replaces Reason with its own
                // error text.
                opt.Reason = "只读：未适配的配置项，请直接改中途加入模组自己的 cfg。";
                _options.Add(opt);
            }
        }

        /// <summary>
        /// Linear search of the catalog by exact key; returns null for unknown keys.
        /// </summary>
        private static Meta FindMeta(string key)
        {
            foreach (var m in Catalog)
            {
                if (m.Key == key) return m;
            }
            return null;
        }

        /// <summary>
        /// Compares generic type definitions, so a non-generic type or a type derived from
        /// ConfigEntry&lt;T&gt; returns false.
        /// </summary>
        private static bool IsConfigEntry(Type t)
        {
            return t != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ConfigEntry<>);
        }

        /// <summary>
        /// Maps the runtime type of the entry's current value to a Kind and fills only the matching
        /// value field; the other value fields keep their defaults. This method only ever sets
        /// Supported to false, never back to true.
        /// </summary>
        private void ReadInto(LateJoinOption opt)
        {
            try
            {
                var raw = ReadEntry(opt.Key);
                if (raw == null)
                {
                    opt.Supported = false;
                    opt.Reason = "读取失败：配置项实例为空（插件可能还没初始化完）。";
                    return;
                }

                var t = raw.GetType();
                // Exact type matches only, so a long or double value falls through to the
                // unsupported branch.
                if (t == typeof(bool))
                {
                    opt.Kind = LateJoinOptionKind.Bool;
                    opt.BoolValue = (bool)raw;
                }
                else if (t == typeof(int))
                {
                    opt.Kind = LateJoinOptionKind.Int;
                    opt.IntValue = (int)raw;
                }
                else if (t == typeof(float))
                {
                    opt.Kind = LateJoinOptionKind.Float;
                    opt.FloatValue = (float)raw;
                }
                else if (t == typeof(string))
                {
                    opt.Kind = LateJoinOptionKind.String;
                    opt.StringValue = (string)raw;
                }
                else if (t.IsEnum)
                {
                    opt.Kind = LateJoinOptionKind.Enum;
                    opt.EnumNames = Enum.GetNames(t);
                    var values = Enum.GetValues(t);
                    // Enum.GetNames and Enum.GetValues list members in the same order, so
                    // EnumIndex points at the matching name. A value that is not a declared
                    // member, such as a combination of flags, gives -1 and falls back to 0.
                    opt.EnumIndex = Array.IndexOf(values, raw);
                    if (opt.EnumIndex < 0) opt.EnumIndex = 0;
                }
                else
                {
                    opt.Supported = false;
                    opt.Reason = "暂不支持该类型（" + t.Name + "），请改中途加入模组自己的 cfg。";
                }
            }
            catch (Exception ex)
            {
                opt.Supported = false;
                opt.Reason = "读取异常：" + ex.GetType().Name;
                Log.Debug("[中途加入] 读取 " + opt.Key + " 异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Two reflection steps: the field holds the ConfigEntry object, and its Value property
        /// holds the setting. A missing plugin, key or entry returns null, which ReadInto reports
        /// as an empty instance.
        /// </summary>
        private object ReadEntry(string key)
        {
            if (_plugin == null) return null;
            if (!_entries.TryGetValue(key, out var f)) return null;

            var entry = f.GetValue(_plugin);
            if (entry == null) return null;
            var valueProp = entry.GetType().GetProperty("Value");
            return valueProp != null ? valueProp.GetValue(entry) : null;
        }

        /// <summary>
        /// Linear search over the current scan's options; returns null before any scan or for an
        /// unknown key.
        /// </summary>
        public LateJoinOption Find(string key)
        {
            foreach (var o in _options)
            {
                if (o.Key == key) return o;
            }
            return null;
        }

        // ---------------- 写入 ----------------
        // 写入 ConfigEntry.Value 后再补一次 Save()，
        // 保证「写回中途加入模组自己的 cfg 文件」这条路一定成立。

        public (bool ok, string message) SetBool(string key, bool value) => SetValue(key, value);
        public (bool ok, string message) SetInt(string key, int value) => SetValue(key, value);
        public (bool ok, string message) SetString(string key, string value) => SetValue(key, value);

        /// <summary>
        /// The index counts into Enum.GetValues of the entry's declared T, the same order used when
        /// reading EnumIndex. For an enum {A = 0, B = 5}, index 1 writes B, and index 2 is rejected
        /// as out of range.
        /// </summary>
        public (bool ok, string message) SetEnumIndex(string key, int index)
        {
            try
            {
                if (!_entries.TryGetValue(key, out var f)) return (false, "中途加入模组未提供该配置项。");
                // Uses the declared generic argument rather than the current value, so this check
                // works even when the entry's value could not be read.
                var vt = EntryValueType(f);
                if (vt == null || !vt.IsEnum) return (false, "该配置项不是枚举类型。");

                var values = Enum.GetValues(vt);
                if (index < 0 || index >= values.Length) return (false, "选项下标越界。");
                return SetValue(key, values.GetValue(index));
            }
            catch (Exception ex)
            {
                Log.Warn("[中途加入] 写入枚举 " + key + " 失败：" + ex.Message);
                return (false, "写入失败：" + ex.GetType().Name);
            }
        }

        /// <summary>
        /// Refuses every write when no instance is installed. Enum targets go through
        /// Convert.ToInt32 and then Enum.ToObject, so both an int and a boxed enum work. Other
        /// types use Convert.ChangeType: an int 3 written to a float entry becomes 3f, while a
        /// string that cannot be parsed throws and comes back as a failure message.
        /// </summary>
        private (bool ok, string message) SetValue(string key, object value)
        {
            if (!IsInstalled || _plugin == null) return (false, "未检测到中途加入模组，无法写入。");

            try
            {
                if (!_entries.TryGetValue(key, out var f)) return (false, "中途加入模组未提供配置项 " + key + "（版本不一致）。");
                var entry = f.GetValue(_plugin);
                if (entry == null) return (false, "配置项实例为空，无法写入。");

                var valueProp = entry.GetType().GetProperty("Value");
                // Guards against entry types whose Value property is missing or has no setter.
                if (valueProp == null || !valueProp.CanWrite) return (false, "该配置项不可写。");

                var vt = valueProp.PropertyType;
                object converted = vt.IsEnum
                    ? Enum.ToObject(vt, Convert.ToInt32(value))
                    : Convert.ChangeType(value, vt);

                valueProp.SetValue(entry, converted);
                // Runs only after the value was set; a failed save is logged there and does not
                // make this call fail.
                SaveStarLinkConfig();

                // 把界面上的快照也刷新一下
                var opt = Find(key);
                // Re-reads the entry so the panel shows what it now holds rather than the value
                // that was requested.
                if (opt != null) ReadInto(opt);

                return (true, "已写入中途加入模组配置并保存。");
            }
            catch (Exception ex)
            {
                Log.Warn("[中途加入] 写入 " + key + " 失败：" + ex.Message);
                return (false, "写入失败：" + ex.GetType().Name + "（可改中途加入模组自己的 cfg 兜底）");
            }
        }

        /// <summary>
        /// Returns T from a field typed ConfigEntry&lt;T&gt;; any other field type gives null.
        /// </summary>
        private static Type EntryValueType(FieldInfo field)
        {
            if (!IsConfigEntry(field.FieldType)) return null;
            var args = field.FieldType.GetGenericArguments();
            return args.Length == 1 ? args[0] : null;
        }

        /// <summary>
        /// 把这次改动真正落到「中途加入模组自己的」cfg 文件里。
        /// 走对方插件自己的 Config.Save()，取不到就只记一条警告（改动仅在内存生效）。
        /// </summary>
        private void SaveStarLinkConfig()
        {
            try
            {
                // Without a plugin type there is nothing to save, and no warning is logged.
                if (_pluginType == null) return;
                // Looks up Config on the plugin's own type with both public and non-public
                // instance flags; a value that is not a ConfigFile counts as not found.
                var configProp = _pluginType.GetProperty("Config", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                ConfigFile cfg = configProp != null ? configProp.GetValue(_plugin) as ConfigFile : null;
                if (cfg != null)
                {
                    cfg.Save();
                }
                else
                {
                    Log.Warn("[中途加入] 未取到 ConfigFile，本次改动仅在内存生效。");
                }
            }
            catch (Exception ex)
            {
                Log.Warn("[中途加入] 保存配置异常：" + ex.Message);
            }
        }

        // ---------------- 兼容检测 ----------------

        private void DetectYield()
        {
            // Reset first, so a refresh with no competitors clears the warning left by an earlier
            // one.
            CompatibilityYielded = false;
            YieldReason = "";

            Competitors = ScanCompetitors();
            // With no competing plugin loaded, nothing is reported, whatever the compatibility
            // setting.
            if (string.IsNullOrEmpty(Competitors)) return;

            // 兼容模式开着且有同类模组 → 中途加入模组自己会让位
            var compat = Find("CompatibilityMode");
            // A missing or unreadable CompatibilityMode option is treated the same as the option
            // being off.
            if (compat == null || !compat.Supported || !compat.BoolValue)
            {
                YieldReason = "检测到同类中途加入模组（" + Competitors + "），但「兼容其他中途加入模组」是关闭状态：两套协议会同时跑，可能重复同步或卡加载。建议打开兼容，或只留一个。";
                return;
            }

            // 兼容已开：尝试读运行时自检结果（版本不同可能没有，失败就退到"通常会让位"的文案）
            if (TryReadRuntimeYield(out var yielded))
            {
                // A runtime flag was found: its value decides which of the two messages is shown.
                CompatibilityYielded = yielded;
                YieldReason = yielded
                    ? "检测到同类模组（" + Competitors + "），中途加入模组已自动让位：不应用补丁、不改房名前缀、不强制开放房间。"
                    : "检测到同类模组（" + Competitors + "），但中途加入模组运行时未让位（可能需重启游戏）。";
            }
            else
            {
                // No runtime flag could be found, so the plugin is assumed to have stepped aside
                // because compatibility mode is on.
                CompatibilityYielded = true;
                YieldReason = "检测到同类模组（" + Competitors + "），中途加入模组按兼容模式应已让位（不接管中途加入）。若实际仍能中途加入，说明另一套模组在接管。";
            }
        }

        /// <summary>
        /// Collects loaded GUIDs that start with any CompetingGuids prefix, ignoring case. Both
        /// supported GUIDs are excluded first, in any letter case, so the target plugin never
        /// counts as its own competitor.
        /// </summary>
        private string ScanCompetitors()
        {
            var found = new List<string>();
            try
            {
                foreach (var kv in BepInEx.Bootstrap.Chainloader.PluginInfos)
                {
                    var guid = kv.Key;
                    if (string.IsNullOrEmpty(guid)) continue;
                    if (Array.Exists(SupportedGuids, g => string.Equals(guid, g, StringComparison.OrdinalIgnoreCase))) continue;

                    if (Array.Exists(CompetingGuids, p => guid.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
                        found.Add(guid);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("[中途加入] 同类模组扫描异常：" + ex.Message);
            }
            // If enumeration throws partway through, the GUIDs found so far are still returned.
            return string.Join(", ", found.ToArray());
        }

        /// <summary>
        /// 尝试找星轨模组暴露的运行时自检标志（版本升级后字段名可能变，所以按名字搜 yield/bypass/suspend，先字段再属性，最后放弃）。
        /// 只读，不写。
        /// </summary>
        private bool TryReadRuntimeYield(out bool value)
        {
            // Returns true only when a matching flag was found; value then holds that flag's
            // state, and it is false otherwise.
            value = false;
            if (_pluginType == null) return false;

            try
            {
                // 1) 字段：bool 且名字像"让位/绕过/暂停"
                foreach (var f in _pluginType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    // Fields are searched before properties, and the first bool whose lowercased
                    // name contains one of the three words wins.
                    if (f.FieldType != typeof(bool)) continue;
                    var n = f.Name.ToLowerInvariant();
                    if (n.Contains("yield") || n.Contains("bypass") || n.Contains("suspend"))
                    {
                        value = (bool)f.GetValue(_plugin);
                        return true;
                    }
                }

                // 2) 属性：bool 且可读
                foreach (var p in _pluginType.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (p.PropertyType != typeof(bool) || !p.CanRead) continue;
                    var n = p.Name.ToLowerInvariant();
                    if (n.Contains("yield") || n.Contains("bypass") || n.Contains("suspend"))
                    {
                        value = (bool)p.GetValue(_plugin);
                        return true;
                    }
                }
            }
            catch
            {
                // 忽略：找不到就走兜底文案
            }
            // Also reached when the search throws; DetectYield then uses its fallback message.
            return false;
        }

        // ---------------- 房间状态（只读）----------------

        private void ReadRoom()
        {
            // Everything is reset before probing, so every early return leaves the dash and zero
            // counts.
            RoomText = "—";
            PlayerCount = 0;
            MaxPlayers = 0;
            RoomIsPublic = false;
            RoomIsOpen = false;

            try
            {
                // Without the Photon type, RoomText stays the dash placeholder rather than the
                // not-in-room text.
                var net = GameReflector.FindType("Photon.Pun.PhotonNetwork", "PhotonNetwork");
                if (net == null) return;

                var current = GameReflector.ProbeStaticMember(net, "CurrentRoom", "Room");
                // No current room is reported as not in a room, with all flags false and counts
                // zero.
                if (!current.Success || current.Value == null)
                {
                    RoomText = "未在房间中";
                    return;
                }

                var room = current.Value;
                // Each member is tried under both capitalizations, since the probe accepts several
                // names.
                RoomIsPublic = ReadBoolMember(room, "IsVisible", "isVisible");
                RoomIsOpen = ReadBoolMember(room, "IsOpen", "isOpen");
                PlayerCount = ReadIntMember(room, "PlayerCount", "playerCount");
                MaxPlayers = ReadIntMember(room, "MaxPlayers", "maxPlayers");

                // A public, open room with 3 of 6 players renders as "公开 · 开放 · 3/6".
                RoomText = string.Format("{0} · {1} · {2}/{3}",
                    RoomIsPublic ? "公开" : "私人",
                    RoomIsOpen ? "开放" : "关闭",
                    PlayerCount,
                    MaxPlayers);
            }
            catch (Exception ex)
            {
                // Fields read before an exception keep their values, while RoomText stays the
                // dash.
                Log.Debug("[中途加入] 房间状态读取失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Returns false when the member is missing or its value cannot be read as a bool.
        /// </summary>
        private static bool ReadBoolMember(object target, params string[] names)
        {
            var r = GameReflector.ProbeInstanceMember(target, names);
            return r.Success && GameReflector.TryAsBool(r.Value, out var b) && b;
        }

        /// <summary>
        /// Returns 0 when the member is missing or its value cannot be read as an int.
        /// </summary>
        private static int ReadIntMember(object target, params string[] names)
        {
            var r = GameReflector.ProbeInstanceMember(target, names);
            return r.Success && GameReflector.TryAsInt(r.Value, out var i) ? i : 0;
        }

        /// <summary>
        /// Immutable catalog item pairing a plugin field name with its Chinese label, description
        /// and section; Danger defaults to false.
        /// </summary>
        private sealed class Meta
        {
            public readonly string Key;
            public readonly string Label;
            public readonly string Desc;
            public readonly string Section;
            public readonly bool Danger;
            public Meta(string key, string label, string desc, string section, bool danger = false)
            {
                Key = key;
                Label = label;
                Desc = desc;
                Section = section;
                Danger = danger;
            }
        }
    }

    /// <summary>
    /// Mutable per-scan snapshot of one entry. Only the value field that matches Kind is
    /// meaningful. Supported starts true and is cleared whenever reading fails or writing through
    /// the panel is not allowed.
    /// </summary>
    public sealed class LateJoinOption
    {
        public string Key = "";
        public string Label = "";
        public string Description = "";
        public string Section = "";
        public LateJoinOptionKind Kind;
        public bool Danger;

        public bool BoolValue;
        public int IntValue;
        public float FloatValue;
        public int EnumIndex;
        public string StringValue = "";
        /// <summary>
        /// Starts as an empty array rather than null, so UI code can index it without a null check.
        /// </summary>
        public string[] EnumNames = new string[0];

        public bool Supported = true;
        public string Reason = "";
    }
}
