/*
 * Gathers the config entries of every loaded BepInEx plugin into a cached catalogue, and draws one
 * plugin's entries as an editable, searchable page. Scan walks Chainloader.PluginInfos and
 * rebuilds three shared static collections together: a list sorted by display name, a lookup by
 * GUID, and a lookup by favourite key. EnsureLoaded decides when a scan is stale. ModSettingsPage
 * receives one ModItem. Every frame it filters the entries, works out the scroll height, and then
 * draws section headers and rows. Each row's editor writes the value, saves the whole config file
 * at once, shows a toast and reports the favourite key to the runtime.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// 枚举所有已加载插件的 ConfigFile。
    /// </summary>
    internal static class ModConfigCatalog
    {
        /// <summary>
        /// Time.unscaledTime at the end of the last scan. Both EnsureLoaded and Scan measure
        /// staleness from it.
        /// </summary>
        static double _stamp;
        static bool _loaded;
        /// <summary>
        /// Cached, ByGuid and ByKey are cleared and refilled in place by every scan, so a list
        /// handed out earlier changes under its holder.
        /// </summary>
        static readonly List<ModItem> Cached = new List<ModItem>();
        static readonly Dictionary<string, ModItem> ByGuid = new Dictionary<string, ModItem>();
        /// <summary>
        /// Keys come from MenuFavorites.MakeKey, so a stored favourite can be turned straight back
        /// into its plugin and entry.
        /// </summary>
        static readonly Dictionary<string, EntryRef> ByKey = new Dictionary<string, EntryRef>();

        internal sealed class ModItem
        {
            public PluginInfo Info;
            public string Name;
            public string DisplayName;
            public string Guid;
            public string Version;
            public ConfigFile Config;
            public int EntryCount;
            /// <summary>
            /// Sorted by section, then by key, ignoring case, after all entries are read.
            /// </summary>
            public readonly List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> Entries
                = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>();
            /// <summary>
            /// Keyed by EntryKey(section, key). A duplicate pair overwrites the earlier one, while
            /// Entries keeps both.
            /// </summary>
            public readonly Dictionary<string, KeyValuePair<ConfigDefinition, ConfigEntryBase>> Map
                = new Dictionary<string, KeyValuePair<ConfigDefinition, ConfigEntryBase>>();
        }

        internal sealed class EntryRef
        {
            public ModItem Mod;
            public ConfigDefinition Def;
            public ConfigEntryBase Entry;
            public string Key;
        }

        /// <summary>
        /// Reading this can start a rescan, so it may cost a full scan on the frame that reads it.
        /// </summary>
        public static List<ModItem> ModsCached { get { EnsureLoaded(); return Cached; } }
        /// <summary>
        /// Counts only plugins that made it into Cached, that is those with at least one readable
        /// entry.
        /// </summary>
        public static int TotalEntries { get; private set; }

        /// <summary>
        /// For example, a scan at t = 10 s stays in use until an access after t = 55 s. Because
        /// _loaded is false after Invalidate, the next access rescans at once.
        /// </summary>
        public static void EnsureLoaded()
        {
            // 缓存超过 45 秒后重新扫描。
            if (!_loaded || Time.unscaledTime - _stamp > 45.0) Scan(false);
        }

        /// 强制下次访问时重新扫描。
        public static void Invalidate() { _loaded = false; }

        /// <summary>
        /// A non-forced call within 2 s of a finished scan returns the cache unchanged. A forced
        /// call, or a call while _loaded is false, always rebuilds.
        /// </summary>
        public static List<ModItem> Scan(bool force)
        {
            if (!force && _loaded && Time.unscaledTime - _stamp < 2.0) return Cached;
            Cached.Clear();
            ByGuid.Clear();
            ByKey.Clear();
            TotalEntries = 0;
            try
            {
                // The dictionary key is the plugin's GUID string. It stands in for the name and
                // GUID when Metadata is null.
                foreach (KeyValuePair<string, PluginInfo> pair in BepInEx.Bootstrap.Chainloader.PluginInfos)
                {
                    PluginInfo info = pair.Value;
                    // Plugins that have no live instance or no ConfigFile cannot be edited, so
                    // they are left out.
                    if (info == null || info.Instance == null) continue;
                    ConfigFile file = info.Instance.Config;
                    if (file == null) continue;
                    // The plugin with this one fixed GUID is never listed or indexed.
                    if (info.Metadata != null && info.Metadata.GUID == Plugin.Guid) continue; // 防自噬

                    // Without metadata, the version shows as "?".
                    var item = new ModItem
                    {
                        Info = info,
                        Name = info.Metadata != null ? info.Metadata.Name : pair.Key,
                        DisplayName = ModText.ModName(info.Metadata != null ? info.Metadata.GUID : pair.Key,
                            info.Metadata != null ? info.Metadata.Name : pair.Key),
                        Guid = info.Metadata != null ? info.Metadata.GUID : pair.Key,
                        Version = info.Metadata != null ? info.Metadata.Version.ToString() : "?",
                        Config = file,
                    };
                    // If enumerating one plugin's file fails, only that plugin is skipped and the
                    // scan goes on to the next one.
                    try
                    {
                        foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> kv in file)
                        {
                            item.EntryCount++;
                            item.Map[EntryKey(kv.Key.Section, kv.Key.Key)] = kv;
                            item.Entries.Add(kv);
                            // Uses the same key format as MenuFavorites, so a favourite found
                            // later points to this exact definition and entry.
                            string favKey = MenuFavorites.MakeKey(item.Guid, kv.Key.Section, kv.Key.Key);
                            ByKey[favKey] = new EntryRef { Mod = item, Def = kv.Key, Entry = kv.Value, Key = favKey };
                        }
                    }
                    catch (Exception e) { MenuKitRuntime.LogWarn("entries: " + e.Message); continue; }
                    // Plugins with no entries are dropped, so every listed mod has at least one
                    // row.
                    if (item.EntryCount == 0) continue;
                    item.Entries.Sort((a, b) =>
                    {
                        int c = string.Compare(a.Key.Section, b.Key.Section, StringComparison.OrdinalIgnoreCase);
                        return c != 0 ? c : string.Compare(a.Key.Key, b.Key.Key, StringComparison.OrdinalIgnoreCase);
                    });
                    Cached.Add(item);
                    ByGuid[item.Guid] = item;
                    TotalEntries += item.EntryCount;
                }
            }
            catch (Exception e) { MenuKitRuntime.LogWarn("scan mods: " + e.Message); }
            // Runs even when the outer loop threw, so whatever was gathered is still sorted and
            // served.
            Cached.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase));
            // The stamp and flag are set even after a failure, so a failed scan is not repeated
            // until the 45 s window runs out or Invalidate is called.
            _stamp = Time.unscaledTime;
            _loaded = true;
            return Cached;
        }

        /// <summary>
        /// Joins section and key with a newline. For example, "General" and "Enabled" give
        /// "General\nEnabled".
        /// </summary>
        static string EntryKey(string section, string key) { return section + "\n" + key; }

        /// <summary>
        /// Null or empty gives null. Otherwise the lookup is an exact, case-sensitive match on the
        /// GUID.
        /// </summary>
        public static ModItem FindMod(string guid)
        {
            EnsureLoaded();
            if (string.IsNullOrEmpty(guid)) return null;
            ModItem item;
            return ByGuid.TryGetValue(guid, out item) ? item : null;
        }

        /// <summary>
        /// A null key becomes "", because Dictionary throws on a null key.
        /// </summary>
        public static bool TryGetEntry(string favoriteKey, out EntryRef entry)
        {
            EnsureLoaded();
            return ByKey.TryGetValue(favoriteKey ?? "", out entry);
        }

        /// <summary>
        /// Builds a fresh list with the same ordering as Scan, without touching the cache. A null
        /// file gives an empty list, and an enumeration error gives what was read before it,
        /// sorted.
        /// </summary>
        public static List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> Entries(ConfigFile file)
        {
            var list = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>();
            if (file == null) return list;
            try { foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> kv in file) list.Add(kv); }
            catch (Exception e) { MenuKitRuntime.LogWarn("entries: " + e.Message); }
            list.Sort((a, b) =>
            {
                int c = string.Compare(a.Key.Section, b.Key.Section, StringComparison.OrdinalIgnoreCase);
                return c != 0 ? c : string.Compare(a.Key.Key, b.Key.Key, StringComparison.OrdinalIgnoreCase);
            });
            return list;
        }
    }

    /// <summary>单个 Mod 的独立配置页。</summary>
    internal sealed class ModSettingsPage : MenuKitPage
    {
        /// <summary>
        /// Runtime used to navigate to this page and to report saved changes.
        /// </summary>
        readonly MenuKitRuntime _rt;
        readonly ModConfigCatalog.ModItem _mod;
        /// <summary>
        /// Text typed into free-form fields but not yet applied, keyed like bufKey in DrawEntryRow.
        /// It lasts across frames until Apply is pressed.
        /// </summary>
        readonly Dictionary<string, string> _buffers = new Dictionary<string, string>();
        /// <summary>
        /// Uses the ModItem's own sorted list when it has entries, or else a fresh list read from
        /// the file.
        /// </summary>
        readonly List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> _entries;
        Vector2 _scroll;
        string _search = "";
        /// <summary>
        /// Unscaled heights. Draw multiplies them by MenuKitWidgets.Scale, and both of its passes
        /// must use the same values.
        /// </summary>
        const float RowH = 36f, SectionH = 32f;

        public ModSettingsPage(MenuKitRuntime rt, ModConfigCatalog.ModItem mod)
        {
            _rt = rt;
            _mod = mod;
            _entries = mod.Entries != null && mod.Entries.Count > 0 ? mod.Entries : ModConfigCatalog.Entries(mod.Config);
        }

        /// <summary>
        /// One page id per plugin GUID.
        /// </summary>
        public override string Id { get { return "mod:" + _mod.Guid; } }
        public override string TitleKey { get { return _mod.DisplayName; } }
        public override string PathKey { get { return "menu.mods / " + _mod.DisplayName; } }
        public override bool InNav { get { return false; } }
        public override string NavId { get { return "mods"; } }
        public override bool DrawOwnScroll { get { return true; } }

        /// 从 /mod 卡片跳进来时预填搜索词。
        public string PendingQuery;

        /// <summary>
        /// Takes PendingQuery only once and clears it, so coming back later keeps whatever the user
        /// typed. A null or empty query leaves the current search and scroll as they are.
        /// </summary>
        public override void OnShow()
        {
            if (!string.IsNullOrEmpty(PendingQuery))
            {
                _search = PendingQuery;
                PendingQuery = null;
                _scroll = Vector2.zero;
            }
        }

        /// <summary>
        /// Lays out a 64·s header with a 10·s gap, then a 30·s search row with a 10·s gap, then the
        /// list. A first pass filters rows and adds up their height. A second pass inside
        /// ScrollList draws the same rows, so the two must stay in step.
        /// </summary>
        public override void Draw(Rect content)
        {
            float s = MenuKitWidgets.Scale;
            float y = content.y;

            MenuKitWidgets.PageHeader(new Rect(content.x, y, content.width, 64f * s),
                _mod.DisplayName, "v" + _mod.Version + "  ·  " + _mod.Guid, IsHighlighted);
            y += 74f * s;

            // 搜索栏：让几十项配置可以靠打字直达，而不是一直翻。
            float countW = 130f * s;
            _search = MenuKitWidgets.TextField(new Rect(content.x, y, content.width - countW, 30f * s),
                _search, MenuKitLoc.T("menu.mods.searchEntry"), 80);
            GUI.Label(new Rect(content.xMax - countW + 8f * s, y, countW - 8f * s, 30f * s),
                MenuKitLoc.T("menu.mods.favCount") + " " + CountFavorites(), MenuKitWidgets.Styles.CaptionRight);
            y += 40f * s;

            // Lower-cased once here. Each row is matched on its raw key, its section or its
            // localised label.
            string filter = (_search ?? "").ToLowerInvariant();
            float rowH = RowH * s, sectionH = SectionH * s;
            // With s = 1, three matching rows in two sections give 8 + 3·36 + 2·32 = 180. The
            // starting 8 leaves spare space under the last row, because drawing starts at 0.
            float contentH = 8f * s;
            string lastSection = null;
            var visible = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>();
            for (int i = 0; i < _entries.Count; i++)
            {
                KeyValuePair<ConfigDefinition, ConfigEntryBase> item = _entries[i];
                if (filter.Length > 0 && !item.Key.Key.ToLowerInvariant().Contains(filter)
                    && !item.Key.Section.ToLowerInvariant().Contains(filter)
                    && !ModText.Key(_mod.Guid, item.Key.Section, item.Key.Key).ToLowerInvariant().Contains(filter)) continue;
                visible.Add(item);
                contentH += rowH;
                // A header is counted each time the section changes from the row before. The
                // section sort in the catalogue keeps each section's rows together.
                if (item.Key.Section != lastSection) { contentH += sectionH; lastSection = item.Key.Section; }
            }
            // When no row matches, a message is shown and no scroll area is drawn.
            if (visible.Count == 0)
            {
                MenuKitWidgets.Label(new Rect(content.x, y, content.width, 26f * s), MenuKitLoc.T("menu.mods.noMatch"), true);
                return;
            }
            // The viewport is never shorter than 80·s, even when the header leaves less room.
            float height = Mathf.Max(80f * s, content.yMax - y);
            var viewport = new Rect(content.x, y, content.width, height);
            _scroll = MenuKitWidgets.ScrollList(viewport, _scroll, contentH, inner =>
            {
                // Coordinates are relative to the inner scroll area. The header sits 4·s below the
                // top of its section band.
                float yy = 0f;
                string last = null;
                for (int i = 0; i < visible.Count; i++)
                {
                    KeyValuePair<ConfigDefinition, ConfigEntryBase> item = visible[i];
                    if (item.Key.Section != last)
                    {
                        last = item.Key.Section;
                        MenuKitWidgets.Section(new Rect(inner.x, yy + 4f * s, inner.width, 24f * s), ModText.Section(_mod.Guid, last));
                        yy += sectionH;
                    }
                    // The row is drawn 2·s shorter than its slot, which leaves a gap between rows.
                    DrawEntryRow(new Rect(inner.x, yy, inner.width, rowH - 2f * s), s, item.Value, item.Key);
                    yy += rowH;
                }
            });
        }

        /// <summary>
        /// Checks every stored favourite on each draw and counts those whose GUID part equals this
        /// plugin's GUID.
        /// </summary>
        int CountFavorites()
        {
            int n = 0;
            IReadOnlyList<string> keys = MenuFavorites.All;
            for (int i = 0; i < keys.Count; i++)
            {
                if (MenuFavorites.Split(keys[i], out string g, out _, out _) && g == _mod.Guid) n++;
            }
            return n;
        }

        /// <summary>
        /// Uses two keys and a label: favKey for favourites and change reports, label for display,
        /// and bufKey for the text buffer and the dropdown id.
        /// </summary>
        void DrawEntryRow(Rect row, float s, ConfigEntryBase entry, ConfigDefinition def)
        {
            string favKey = MenuFavorites.MakeKey(_mod.Guid, def.Section, def.Key);
            string label = ModText.Key(_mod.Guid, def.Section, def.Key);
            Type type = entry.SettingType;

            // On hover the row gets a faint tint: the card colour mixed 8% towards the accent.
            if (MenuKitWidgets.IsHover(row))
                GUI.DrawTexture(row, MenuKitStyles.Rounded(Mathf.RoundToInt(6f * s), MenuKitStyles.Mix(MenuKitWidgets.Styles.Theme.Card, MenuKitWidgets.Styles.Theme.Accent, 0.08f)));

            float starSize = 26f * s;
            // For example, with s = 1 a 600-wide row gives 228, a 300-wide row is clamped up to
            // 150, and a 1000-wide row is clamped down to 340. The label gets what is left, but
            // never less than 80·s.
            float controlW = Mathf.Clamp(row.width * 0.38f, 150f * s, 340f * s);
            float labelW = Mathf.Max(80f * s, row.width - controlW - starSize - 24f * s);
            GUI.Label(new Rect(row.x + 6f * s, row.y + 2f * s, labelW, 20f * s), label, MenuKitWidgets.Styles.Label);
            GUI.Label(new Rect(row.x + 6f * s, row.y + 19f * s, labelW, 14f * s), def.Key + "  ·  " + type.Name, MenuKitWidgets.Styles.Caption);
            // The star toggles membership. Toggle's result picks the "added" or "removed" toast.
            if (MenuKitWidgets.StarButton(new Rect(row.xMax - starSize - 2f * s, row.y + (row.height - starSize) / 2f, starSize, starSize), MenuFavorites.Contains(favKey)))
            {
                MenuKitWidgets.Toast(MenuFavorites.Toggle(favKey) ? MenuKitLoc.T("menu.mods.favAdded", _rt.QuickKey) : MenuKitLoc.T("menu.mods.favRemoved"), 3f);
            }

            // The control sits to the left of the star, 8·s clear of it.
            Rect control = new Rect(row.xMax - starSize - 8f * s - controlW, row.y + 4f * s, controlW, 26f * s);
            string bufKey = _mod.Guid + ":" + def.Section + ":" + def.Key;
            if (type == typeof(bool))
            {
                // If the boxed value is not a bool, the toggle shows false.
                bool b = entry.BoxedValue is bool ? (bool)entry.BoxedValue : false;
                // After an apply, drawing of this row stops for the frame.
                if (MenuKitWidgets.ToggleCompact(control, ref b)) { Apply(entry, b, label, favKey); return; }
            }
            else if (type.IsEnum)
            {
                // Picks the name that matches the current value, ignoring case. If none matches,
                // the dropdown shows the first name.
                string[] names = Enum.GetNames(type);
                int idx = 0;
                object current = entry.BoxedValue;
                for (int i = 0; i < names.Length; i++)
                    if (string.Equals(names[i], current == null ? null : current.ToString(), StringComparison.OrdinalIgnoreCase)) { idx = i; break; }
                int before = idx;
                // Applies only when the selection really changed, not whenever the dropdown
                // reports activity.
                if (MenuKitWidgets.Dropdown(control, "cfg_" + bufKey, "", names, ref idx) && idx != before)
                {
                    try { Apply(entry, Enum.Parse(type, names[idx]), label, favKey); }
                    catch (Exception e) { MenuKitWidgets.Toast(e.Message, 3f); }
                }
            }
            else
            {
                string text;
                // The buffer is seeded from the saved serialized value the first time the row is
                // drawn. Typed text then persists because it is written back every frame.
                if (!_buffers.TryGetValue(bufKey, out text))
                    text = entry.GetSerializedValue();
                text = MenuKitWidgets.TextField(new Rect(control.x, control.y, control.width - 64f * s, control.height), text, 160);
                _buffers[bufKey] = text;
                if (MenuKitWidgets.Button(new Rect(control.xMax - 58f * s, control.y, 58f * s, control.height),
                        MenuKitLoc.T("menu.mods.apply")))
                {
                    ApplySerialized(entry, text, label, favKey);
                    // The buffer is removed after the apply whether it succeeded or not, so next
                    // frame the field shows the saved value again.
                    _buffers.Remove(bufKey);
                }
            }
        }

        /// <summary>
        /// Sets the value, then saves the whole file. The success toast and NoteChange only happen
        /// if both steps complete; any exception shows the invalid toast instead.
        /// </summary>
        void Apply(ConfigEntryBase entry, object value, string label, string favKey)
        {
            try
            {
                entry.BoxedValue = value;
                entry.ConfigFile.Save();
                MenuKitWidgets.Toast(MenuKitLoc.T("menu.mods.saved") + "：" + label, 3f);
                _rt.NoteChange(favKey);
            }
            catch (Exception e) { MenuKitWidgets.Toast(MenuKitLoc.T("menu.mods.invalid") + "：" + e.Message, 3f); }
        }

        /// <summary>
        /// Same flow as Apply, but the value is parsed from text. Null text becomes an empty string
        /// before parsing.
        /// </summary>
        void ApplySerialized(ConfigEntryBase entry, string text, string label, string favKey)
        {
            try
            {
                entry.SetSerializedValue(text ?? "");
                entry.ConfigFile.Save();
                MenuKitWidgets.Toast(MenuKitLoc.T("menu.mods.saved") + "：" + label, 3f);
                _rt.NoteChange(favKey);
            }
            catch (Exception e) { MenuKitWidgets.Toast(MenuKitLoc.T("menu.mods.invalid") + "：" + e.Message, 3f); }
        }

        /// <summary>
        /// Runs lazily. It yields one result for the page, using the plugin's Name, and then one
        /// per entry with its localised label. Every result opens this page, not a particular row.
        /// </summary>
        public override IEnumerable<MenuSearchEntry> SearchEntries()
        {
            yield return new MenuSearchEntry(_mod.Name, MenuKitLoc.T("menu.mods") + " / " + _mod.Name, () => _rt.GoTo(this));
            for (int i = 0; i < _entries.Count; i++)
            {
                KeyValuePair<ConfigDefinition, ConfigEntryBase> item = _entries[i];
                yield return new MenuSearchEntry(ModText.Key(_mod.Guid, item.Key.Section, item.Key.Key),
                    _mod.DisplayName + " / " + ModText.Section(_mod.Guid, item.Key.Section), () => _rt.GoTo(this));
            }
        }
    }
}
