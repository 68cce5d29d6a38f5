/*
 * Draws the landing page: a header, four status cards, four quick-action buttons, up to six recent
 * settings and a footer caption. Card figures come from the mod catalog, the favourites store and
 * the runtime's recent list, and are read fresh on each draw. Layout uses one running y offset
 * scaled by the widget scale. The card grid switches between four and two columns with the content
 * width.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    internal sealed class HomePage : MenuKitPage
    {
        private readonly MenuKitRuntime _rt;
        public HomePage(MenuKitRuntime rt) { _rt = rt; }
        public override string Id { get { return "home"; } }
        public override string TitleKey { get { return "menu.home"; } }
        public override int NavOrder { get { return 0; } }
        public override string NavGlyph { get { return "◆"; } }

        public override void Draw(Rect content)
        {
            float s = MenuKitWidgets.Scale;
            float y = content.y + 2 * s;
            MenuKitWidgets.PageHeader(new Rect(content.x, y, content.width, 76f * s), MenuKitLoc.T("menu.home.title"), MenuKitLoc.T("menu.home.desc"), IsHighlighted);
            y += 92f * s;

            // Status pills.
            var mods = ModConfigCatalog.ModsCached;
            int favCount = MenuFavorites.Count;
            int recentCount = _rt.Recent.Count;
            float cardH = 88f * s, gap = 10f * s;
            // Four columns only when the content is wider than 560 scaled units. For example,
            // width 600 at scale 1 gives 4 cards of (600 - 30) / 4 = 142.5 each.
            int cols = content.width > 560f * s ? 4 : 2;
            float w = (content.width - gap * (cols - 1)) / cols;
            for (int i = 0; i < 4; i++)
            {
                int col = i % cols, row = i / cols;
                Rect r = new Rect(content.x + col * (w + gap), y + row * (cardH + gap), w, cardH);
                string stat, caption;
                bool ok = false;
                switch (i)
                {
                    // Only the mods card is drawn with ok set to true.
                    case 0: stat = mods.Count.ToString(); caption = MenuKitLoc.T("menu.status.mods"); ok = true; break;
                    case 1: stat = ModConfigCatalog.TotalEntries.ToString(); caption = MenuKitLoc.T("menu.status.entries"); break;
                    case 2: stat = favCount.ToString(); caption = MenuKitLoc.T("menu.status.fav"); break;
                    default: stat = recentCount.ToString(); caption = MenuKitLoc.T("menu.quick.recent"); break;
                }
                MenuKitWidgets.StatCard(r, stat, caption, null, ok);
            }
            // This is the ceiling of 4 / cols: 1 row for 4 columns and 2 rows for 2. y then clears
            // every card row plus an 8-unit margin.
            int rows = (4 + cols - 1) / cols;
            y += rows * (cardH + gap) + 8 * s;

            // Quick actions.
            MenuKitWidgets.Section(new Rect(content.x, y, content.width, 22f * s), MenuKitLoc.T("menu.home.actions"), false);
            y += 30f * s;
            // Each button is at most 200 scaled units wide, otherwise half the width left after 24
            // units. Width 300 at scale 1 gives (300 - 24) / 2 = 138.
            float bw = Mathf.Min(200f * s, (content.width - 24 * s) / 2);
            if (MenuKitWidgets.Button(new Rect(content.x, y, bw, 34f * s), MenuKitLoc.T("menu.home.openMods"), true, true)) _rt.Navigate(_rt.Stack.Find("mods"));
            if (MenuKitWidgets.Button(new Rect(content.x + bw + 12f * s, y, bw, 34f * s), MenuKitLoc.T("menu.home.openQuick"), true)) _rt.Navigate(_rt.Stack.Find("quick"));
            y += 42f * s;
            if (MenuKitWidgets.Button(new Rect(content.x, y, bw, 34f * s), MenuKitLoc.T("menu.home.openSettings"), true)) _rt.Navigate(_rt.Stack.Find("settings"));
            // Scan runs before the toast, and the cards read the catalog again on the next draw.
            if (MenuKitWidgets.Button(new Rect(content.x + bw + 12f * s, y, bw, 34f * s), MenuKitLoc.T("menu.home.rescan"), true)) { ModConfigCatalog.Scan(true); MenuKitWidgets.Toast(MenuKitLoc.T("menu.mods.scanned"), 3f); }
            y += 48f * s;

            // Recents preview.
            MenuKitWidgets.Section(new Rect(content.x, y, content.width, 22f * s), MenuKitLoc.T("menu.quick.recent"), false);
            y += 30f * s;
            var recent = _rt.Recent;
            if (recent.Count == 0)
            {
                MenuKitWidgets.Label(new Rect(content.x, y, content.width, 24f * s), MenuKitLoc.T("menu.quick.recentEmpty"), true);
                y += 30f * s;
            }
            else
            {
                // An item that no longer resolves is skipped without moving y, so it leaves no gap
                // but still counts toward the six.
                int show = Mathf.Min(6, recent.Count);
                for (int i = 0; i < show; i++)
                {
                    ModConfigCatalog.EntryRef e;
                    if (!ModConfigCatalog.TryGetEntry(recent[i], out e) || e == null) continue;
                    // The label shows ModText.Key for the entry with the mod's display name in a
                    // grey rich-text tag. Clicking opens that mod's config at the key.
                    if (GUI.Button(new Rect(content.x, y, content.width, 30 * s), "•  " + ModText.Key(e.Mod.Guid, e.Def.Section, e.Def.Key) + "    <color=#8A9AA6>" + e.Mod.DisplayName + "</color>", MenuKitWidgets.Styles.NavItem))
                        _rt.OpenModConfig(e.Mod, e.Def.Key);
                    y += 32f * s;
                }
            }

            y += 6 * s;
            MenuKitWidgets.Divider(new Rect(content.x, y, content.width, 1));
            y += 12 * s;
            MenuKitWidgets.Caption(new Rect(content.x, y, content.width, 44f * s), MenuKitLoc.T("menu.home.footer", _rt.MenuKey, _rt.QuickKey, Plugin.Version));
        }

        public override IEnumerable<MenuSearchEntry> SearchEntries()
        {
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.home"), MenuKitLoc.T("menu.home"), () => _rt.GoTo(this));
            // Stack.Find runs inside the lambda, so the page is looked up when the entry is
            // chosen, not when the list is built.
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.home.openMods"), MenuKitLoc.T("menu.home") + " / " + MenuKitLoc.T("menu.mods"), () => _rt.GoTo(_rt.Stack.Find("mods")));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.home.openQuick"), MenuKitLoc.T("menu.home") + " / " + MenuKitLoc.T("menu.quick"), () => _rt.GoTo(_rt.Stack.Find("quick")));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.home.openSettings"), MenuKitLoc.T("menu.home") + " / " + MenuKitLoc.T("menu.settings"), () => _rt.GoTo(_rt.Stack.Find("settings")));
        }
    }
}
