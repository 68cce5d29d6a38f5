/*
 * Draws the quick panel in one of two modes. When the search box has non-blank text, it scans
 * every cached mod config entry and lists up to 60 matches; when the box is blank, it shows
 * starred entries and then recently changed ones. The search result list is cached by query text,
 * so the full scan runs only when the trimmed text changes. Favourites and recents are resolved
 * again from their stored keys on every Draw. Rows open the entry through the runtime's
 * OpenModConfig, and bool favourites can be flipped in place.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    // 快速面板：收藏配置项 / 最近修改 / 跨模块搜索。
    internal sealed class QuickPanelPage : MenuKitPage
    {
        public override string Id => "quick";
        public override string TitleKey => "menu.quick";
        public override int NavOrder => 20;
        public override string NavGlyph => "★";
        /// <summary>
        /// Draw lays out its own ScrollList regions below the search box.
        /// </summary>
        public override bool DrawOwnScroll => true;

        private readonly MenuKitRuntime _rt;
        private string _search = "";
        /// <summary>
        /// The trimmed query _hits was last built for. It is null until the first search, so the
        /// first non-blank query always triggers a scan.
        /// </summary>
        private string _hitsQuery;
        /// <summary>
        /// Holds at most 60 matches, in ModsCached order.
        /// </summary>
        private readonly List<ModConfigCatalog.EntryRef> _hits = new List<ModConfigCatalog.EntryRef>();
        /// <summary>
        /// The hits list and the favourites list both read and write this one offset, so switching
        /// between modes keeps the previous scroll position.
        /// </summary>
        private Vector2 _scroll;

        /// <summary>
        /// Cleared and refilled by CollectFavorites on each Draw while the search box is blank.
        /// </summary>
        private readonly List<ModConfigCatalog.EntryRef> _favorites = new List<ModConfigCatalog.EntryRef>();

        public QuickPanelPage(MenuKitRuntime rt) { _rt = rt; }

        public override void Draw(Rect content)
        {
            float s = MenuKitWidgets.Scale;
            float y = content.y;
            // The header is skipped when the runtime reports IsQuick. Otherwise it takes 66*s,
            // plus a 10*s gap before the search box.
            if (MenuKitRuntime.Instance == null || !MenuKitRuntime.Instance.IsQuick)
            {
                MenuKitWidgets.PageHeader(new Rect(content.x, y, content.width, 66f * s), MenuKitLoc.T("menu.quick.title"), MenuKitLoc.T("menu.quick.desc", _rt.QuickKey), IsHighlighted);
                y += 76f * s;
            }

            _search = MenuKitWidgets.TextField(new Rect(content.x, y, content.width, 30f * s), _search, MenuKitLoc.T("menu.quick.search"), 80);
            y += 40f * s;

            // Whitespace-only input trims to empty, so it shows favourites rather than an empty
            // search.
            string q = (_search ?? "").Trim();
            // The body is never shorter than 60*s. For example, at s=1 with only 20 px left, the
            // list still gets 60 px.
            Rect body = new Rect(content.x, y, content.width, Mathf.Max(60f * s, content.yMax - y));
            if (q.Length > 0)
            {
                RefreshHits(q);
                DrawHits(body, s);
            }
            else
            {
                CollectFavorites();
                DrawFavorites(body, s);
            }
        }

        private void RefreshHits(string q)
        {
            // An unchanged query reuses the previous list without rescanning.
            if (_hitsQuery == q) return;
            _hitsQuery = q;
            _hits.Clear();
            // The needle and every candidate are lowercased with the invariant culture, so
            // matching ignores case. A hit on the shown key text, raw key, raw section, shown
            // section or mod display name is enough.
            string needle = q.ToLowerInvariant();
            var mods = ModConfigCatalog.ModsCached;
            for (int i = 0; i < mods.Count; i++)
            {
                var m = mods[i];
                var ents = m.Entries;
                for (int j = 0; j < ents.Count; j++)
                {
                    var def = ents[j].Key;
                    // This is the same key and section text that the rows display, so what the
                    // user sees is searchable.
                    string key = ModText.Key(m.Guid, def.Section, def.Key);
                    string sec = ModText.Section(m.Guid, def.Section);
                    if (key.ToLowerInvariant().Contains(needle) ||
                        def.Key.ToLowerInvariant().Contains(needle) ||
                        def.Section.ToLowerInvariant().Contains(needle) ||
                        sec.ToLowerInvariant().Contains(needle) ||
                        m.DisplayName.ToLowerInvariant().Contains(needle))
                    {
                        // Key is built with MenuFavorites.MakeKey, the same form used by
                        // favourites, recents and Contains.
                        _hits.Add(new ModConfigCatalog.EntryRef
                        {
                            Mod = m,
                            Def = def,
                            Entry = ents[j].Value,
                            Key = MenuFavorites.MakeKey(m.Guid, def.Section, def.Key),
                        });
                        // Returning here ends the whole scan, not just this mod, so mods later in
                        // ModsCached are never reached once 60 hits exist.
                        if (_hits.Count >= 60) return;
                    }
                }
            }
        }

        private void DrawHits(Rect body, float s)
        {
            float rowH = 42f * s;
            if (_hits.Count == 0)
            {
                MenuKitWidgets.Label(new Rect(body.x, body.y, body.width, 24f * s), MenuKitLoc.T("menu.quick.noMatch"), true);
                return;
            }
            // Content height is hits × rowH. For example, 10 hits at s=1 gives 420. Rows start at
            // 0 inside the scroll view, and each is 6*s shorter than its slot to leave a gap.
            _scroll = MenuKitWidgets.ScrollList(body, _scroll, _hits.Count * rowH, r =>
            {
                for (int i = 0; i < _hits.Count; i++)
                {
                    var e = _hits[i];
                    DrawEntryRow(new Rect(r.x, i * rowH, r.width, rowH - 6f * s), s, e, false);
                }
            });
        }

        private void CollectFavorites()
        {
            _favorites.Clear();
            var keys = MenuFavorites.All;
            for (int i = 0; i < keys.Count; i++)
            {
                // Keys that no longer resolve to an entry are skipped for display but stay in
                // MenuFavorites.
                if (ModConfigCatalog.TryGetEntry(keys[i], out var e) && e != null) _favorites.Add(e);
            }
        }

        private void DrawFavorites(Rect body, float s)
        {
            float favRowH = 44f * s;
            float headH = 30f * s;
            float recentRowH = 38f * s;

            var recent = _rt.Recent;
            var recentRefs = new List<ModConfigCatalog.EntryRef>();
            for (int i = 0; i < recent.Count; i++)
            {
                // Recent keys are resolved in order and deduplicated by Key, keeping the first
                // occurrence.
                if (ModConfigCatalog.TryGetEntry(recent[i], out var e) && e != null && !Contains(recentRefs, e))
                    recentRefs.Add(e);
            }

            // This height has to agree with the drawing below. It sums a header, the favourites
            // (or a 30*s placeholder), a 12*s gap, a second header, the recents (or a placeholder)
            // and 14*s of bottom space. For example, at s=1 with 2 favourites and no recents:
            // 30+88+12+30+30+14 = 204.
            float contentH = headH
                             + (_favorites.Count == 0 ? 30f * s : _favorites.Count * favRowH)
                             + 12f * s
                             + headH
                             + (recentRefs.Count == 0 ? 30f * s : recentRefs.Count * recentRowH)
                             + 14f * s;

            _scroll = MenuKitWidgets.ScrollList(body, _scroll, contentH, r =>
            {
                float y = 2f * s;
                MenuKitWidgets.Section(new Rect(r.x, y, r.width, 22f * s), MenuKitLoc.T("menu.quick.fav"), true);
                y += headH;
                if (_favorites.Count == 0)
                {
                    MenuKitWidgets.Label(new Rect(r.x + 4f * s, y, r.width - 8f * s, 26f * s), MenuKitLoc.T("menu.quick.favEmpty"), true);
                    y += 30f * s;
                }
                else
                {
                    for (int i = 0; i < _favorites.Count; i++)
                    {
                        var fav = _favorites[i];
                        Rect row = new Rect(r.x, y, r.width, favRowH - 6f * s);
                        bool hover = MenuKitWidgets.IsHover(row);
                        GUI.DrawTexture(row, MenuKitStyles.Rounded(Mathf.RoundToInt(8f * s), hover ? MenuKitStyles.Mix(MenuKitWidgets.Styles.Theme.Card, MenuKitWidgets.Styles.Theme.Accent, 0.1f) : MenuKitWidgets.Styles.Theme.Card));

                        // The hit area starts 26*s in and stops 60*s before the right edge, so it
                        // leaves the star and the value/toggle area uncovered. After a click, the
                        // rest of this frame's rows are not drawn.
                        if (GUI.Button(new Rect(row.x + 26f * s, row.y, row.width - 86f * s, row.height), GUIContent.none, GUIStyle.none))
                        {
                            _rt.OpenModConfig(fav.Mod, fav.Def.Key);
                            return;
                        }

                        string k = ModText.Key(fav.Mod.Guid, fav.Def.Section, fav.Def.Key);
                        GUI.Label(new Rect(row.x + 30f * s, row.y + 5f * s, row.width - 150f * s, 20f * s), k, MenuKitWidgets.Styles.Label);
                        GUI.Label(new Rect(row.x + 30f * s, row.y + 23f * s, row.width - 150f * s, 14f * s), fav.Mod.DisplayName + "  ·  " + ModText.Section(fav.Mod.Guid, fav.Def.Section), MenuKitWidgets.Styles.Caption);

                        // 收藏开关（取消收藏）
                        if (MenuKitWidgets.StarButton(new Rect(row.x + 2f * s, row.y + (row.height - 24f * s) / 2f, 24f * s, 24f * s), true))
                        {
                            // The favourites list is rebuilt from MenuFavorites on the next Draw,
                            // so drawing stops here for this frame.
                            MenuFavorites.Remove(fav.Key);
                            return;
                        }

                        // Only bool entries get an inline toggle. Every other type shows its
                        // serialized value, shortened.
                        if (fav.Entry.SettingType == typeof(bool))
                        {
                            // A null boxed value is shown as off.
                            bool cur = (bool)(fav.Entry.BoxedValue ?? false);
                            if (MenuKitWidgets.ToggleCompact(new Rect(row.xMax - 50f * s, row.y + 4f * s, 46f * s, 24f * s), ref cur))
                            {
                                // The steps run in order: assign, save the owning file, record the
                                // key with NoteChange, then show a toast. Any exception surfaces
                                // as a toast with its message, and BoxedValue is already assigned
                                // if Save is what throws.
                                try
                                {
                                    fav.Entry.BoxedValue = cur;
                                    fav.Entry.ConfigFile.Save();
                                    _rt.NoteChange(fav.Key);
                                    MenuKitWidgets.Toast(MenuKitLoc.T("menu.mods.saved") + "：" + k, 3f);
                                }
                                catch (Exception ex) { MenuKitWidgets.Toast(ex.Message, 3.0f); }
                            }
                        }
                        else
                        {
                            GUI.Label(new Rect(row.xMax - 150f * s, row.y, 140f * s, row.height), Short(fav.Entry.GetSerializedValue()), MenuKitWidgets.Styles.CaptionRight);
                        }

                        y += favRowH;
                    }
                }

                y += 10f * s;
                MenuKitWidgets.Section(new Rect(r.x, y, r.width, 22f * s), MenuKitLoc.T("menu.quick.recent"), false);
                y += headH;
                if (recentRefs.Count == 0)
                {
                    MenuKitWidgets.Label(new Rect(r.x + 4f * s, y, r.width - 8f * s, 26f * s), MenuKitLoc.T("menu.quick.recentEmpty"), true);
                    // Returning ends the scroll callback, since nothing is drawn after the recent
                    // section.
                    return;
                }

                for (int i = 0; i < recentRefs.Count; i++)
                {
                    var entry = recentRefs[i];
                    Rect row = new Rect(r.x, y, r.width, recentRowH - 4f * s);
                    string k = ModText.Key(entry.Mod.Guid, entry.Def.Section, entry.Def.Key);
                    // The mod name is appended through a rich-text color tag in the NavItem style.
                    if (GUI.Button(row, k + "    <color=#8A9AA6>" + entry.Mod.DisplayName + "</color>", MenuKitWidgets.Styles.NavItem))
                    {
                        _rt.OpenModConfig(entry.Mod, entry.Def.Key);
                        // Leaves the loop after opening, so no further rows are drawn this frame.
                        break;
                    }

                    y += recentRowH;
                }
            });
        }

        private static bool Contains(List<ModConfigCatalog.EntryRef> list, ModConfigCatalog.EntryRef e)
        {
            // Entries are equal when their Key strings match, which is how recent duplicates are
            // detected.
            for (int i = 0; i < list.Count; i++) if (list[i].Key == e.Key) return true;
            return false;
        }

        private static string Short(string text)
        {
            if (string.IsNullOrEmpty(text)) return "—";
            // Text up to 16 characters passes through unchanged. Longer text keeps 15 characters
            // plus "…", so a 20-character value shows as 16 characters. Null or empty text becomes
            // "—".
            return text.Length <= 16 ? text : text.Substring(0, 15) + "…";
        }

        private void DrawEntryRow(Rect row, float s, ModConfigCatalog.EntryRef e, bool showStar)
        {
            bool hover = MenuKitWidgets.IsHover(row);
            GUI.DrawTexture(row, MenuKitStyles.Rounded(Mathf.RoundToInt(8f * s), hover ? MenuKitStyles.Mix(MenuKitWidgets.Styles.Theme.Card, MenuKitWidgets.Styles.Theme.Accent, 0.1f) : MenuKitWidgets.Styles.Theme.Card));
            string k = ModText.Key(e.Mod.Guid, e.Def.Section, e.Def.Key);
            GUI.Label(new Rect(row.x + 12f * s, row.y + 4f * s, row.width - 150f * s, 20f * s), k, MenuKitWidgets.Styles.Label);
            GUI.Label(new Rect(row.x + 12f * s, row.y + 22f * s, row.width - 150f * s, 14f * s), e.Mod.DisplayName + "  ·  " + ModText.Section(e.Mod.Guid, e.Def.Section), MenuKitWidgets.Styles.Caption);
            GUI.Label(new Rect(row.xMax - 140f * s, row.y, 130f * s, row.height), Short(e.Entry.GetSerializedValue()), MenuKitWidgets.Styles.CaptionRight);
            // This invisible button covers the whole row and is drawn after the labels, so a click
            // anywhere opens the entry.
            if (GUI.Button(row, GUIContent.none, GUIStyle.none)) _rt.OpenModConfig(e.Mod, e.Def.Key);
        }

        /// <summary>
        /// Both search entries navigate to this page.
        /// </summary>
        public override IEnumerable<MenuSearchEntry> SearchEntries()
        {
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.quick"), MenuKitLoc.T("menu.quick"), () => _rt.GoTo(this));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.quick.fav"), MenuKitLoc.T("menu.quick") + " / " + MenuKitLoc.T("menu.quick.fav"), () => _rt.GoTo(this));
        }
    }
}
