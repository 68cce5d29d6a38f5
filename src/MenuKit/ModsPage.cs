/*
 * Draws the add-on list page and turns clicks on it into navigation. On show it makes sure the
 * config catalog is loaded. Each frame it draws a header, the add-on and entry counts with a
 * rescan button, and a search box, then filters the cached add-ons and lays them out as
 * fixed-height rows in a scroll list. Clicking a row, or picking a global search entry, pushes a
 * settings page for that add-on onto the runtime's page stack. Favourite counts come from the
 * shared favourites list and are matched on the add-on GUID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RepoManagerMod.MenuKit;

internal sealed class ModsPage : MenuKitPage
{
    private readonly MenuKitRuntime _rt;
    /// <summary>
    /// The query lives in a field because IMGUI redraws the whole page every frame, so the text
    /// must survive between calls to Draw.
    /// </summary>
    private string _search = "";
    private Vector2 _listScroll;
    public ModsPage(MenuKitRuntime rt) { _rt = rt; }
    public override string Id => "mods";
    public override string TitleKey => "menu.mods";
    public override int NavOrder => 10;
    public override string NavGlyph => "■";
    public override bool DrawOwnScroll => true;

    public override void OnShow()
    {
        // Draw and SearchEntries read ModsCached directly, so the catalog has to be loaded before
        // the page is first drawn.
        ModConfigCatalog.EnsureLoaded();
    }

    public override void Draw(Rect content)
    {
        // Every size is multiplied by the UI scale, and y is a running cursor that moves down past
        // each block in turn: 82 for the header, 36 for the count line and 40 for the search box,
        // all at scale 1.
        float s = MenuKitWidgets.Scale;
        float y = content.y;

        MenuKitWidgets.PageHeader(new Rect(content.x, y, content.width, 70f * s),
            MenuKitLoc.T("menu.mods"), MenuKitLoc.T("menu.mods.desc"), IsHighlighted);
        y += 82f * s;

        var mods = ModConfigCatalog.ModsCached;
        GUI.Label(new Rect(content.x, y, content.width - 120f * s, 26f * s),
            MenuKitLoc.T("menu.mods.count") + " " + mods.Count + "   ·   " +
            MenuKitLoc.T("menu.status.entries") + " " + ModConfigCatalog.TotalEntries,
            MenuKitWidgets.Styles.Muted);
        if (MenuKitWidgets.Button(
                new Rect(content.xMax - 108f * s, y - 2f * s, 108f * s, 28f * s),
                MenuKitLoc.T("menu.mods.refresh")))
        {
            ModConfigCatalog.Scan(true);
            MenuKitWidgets.Toast(MenuKitLoc.T("menu.mods.scanned"));
        }
        y += 36f * s;

        _search = MenuKitWidgets.TextField(new Rect(content.x, y, content.width, 30f * s),
            _search, MenuKitLoc.T("menu.mods.search"), 80);
        y += 40f * s;

        // The match is a case-insensitive substring test on either the display name or the GUID,
        // and a null query is treated as empty. With an empty query every add-on passes. For
        // example, "light" would match a GUID containing "lightsmod".
        string q = (_search ?? "").ToLowerInvariant();
        var shown = new List<ModConfigCatalog.ModItem>();
        for (int i = 0; i < mods.Count; i++)
        {
            var mod = mods[i];
            if (q.Length > 0 &&
                !mod.DisplayName.ToLowerInvariant().Contains(q) &&
                !mod.Guid.ToLowerInvariant().Contains(q))
                continue;
            shown.Add(mod);
        }

        // This message also shows when the catalog has no add-ons at all, and the scroll list is
        // not drawn in that case.
        if (shown.Count == 0)
        {
            MenuKitWidgets.Label(new Rect(content.x, y, content.width, 26f * s),
                MenuKitLoc.T("menu.mods.noConfig"), muted: true);
            return;
        }

        float rowH = 58f * s;
        // The list takes the space left below the cursor, but never less than 60 units of height,
        // so on a very short window it can run past the content rect.
        Rect listView = new Rect(content.x, y, content.width, Mathf.Max(60f * s, content.yMax - y));
        // The content height is rows times row height, so 10 matches at scale 1 give 580 units to
        // scroll through.
        _listScroll = MenuKitWidgets.ScrollList(listView, _listScroll, shown.Count * rowH, view =>
        {
            for (int i = 0; i < shown.Count; i++)
            {
                var mod = shown[i];
                // Row positions are relative to the scroll view (they start at 0, not at y), and
                // each row is 8 units shorter than its slot, which leaves a gap between cards.
                Rect row = new Rect(view.x, i * rowH, view.width, rowH - 8f * s);
                bool hovered = MenuKitWidgets.IsHover(row);
                // On hover the card colour is blended 10% toward the accent colour; otherwise it
                // is the plain card colour.
                GUI.DrawTexture(row, MenuKitStyles.Rounded(Mathf.RoundToInt(8f * s),
                    hovered ? MenuKitStyles.Mix(MenuKitWidgets.Styles.Theme.Card,
                        MenuKitWidgets.Styles.Theme.Accent, 0.10f)
                        : MenuKitWidgets.Styles.Theme.Card));
                GUI.Label(new Rect(row.x + 14f * s, row.y + 8f * s, row.width - 160f * s, 22f * s),
                    mod.DisplayName, MenuKitWidgets.Styles.Label);
                GUI.Label(new Rect(row.x + 14f * s, row.y + 30f * s, row.width - 160f * s, 18f * s),
                    mod.Guid + "  ·  v" + mod.Version + "  ·  " +
                    mod.EntryCount + " " + MenuKitLoc.T("menu.mods.items"), MenuKitWidgets.Styles.Caption);

                int favCount = CountFavorites(mod);
                if (favCount > 0)
                    MenuKitWidgets.Badge(new Rect(row.xMax - 96f * s, row.y + 6f * s, 54f * s, 22f * s),
                        "★ " + favCount, true);
                GUI.Label(new Rect(row.xMax - 34f * s, row.y, 24f * s, row.height), ">",
                    MenuKitWidgets.Styles.Title);

                // The style-less button is drawn last and covers the whole row, so a click
                // anywhere on the card opens the add-on without drawing anything over it.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none))
                    _rt.Stack.Push(new ModSettingsPage(_rt, mod));
            }
        });
    }

    /// <summary>
    /// Counts the favourites whose key splits successfully and whose GUID part is exactly equal
    /// (case-sensitive) to this add-on's GUID. It is called once per visible row on every frame, so
    /// its cost grows with favourites times rows.
    /// </summary>
    private static int CountFavorites(ModConfigCatalog.ModItem mod)
    {
        int n = 0;
        var all = MenuFavorites.All;
        for (int i = 0; i < all.Count; i++)
        {
            if (MenuFavorites.Split(all[i], out string g, out _, out _) && g == mod.Guid) n++;
        }
        return n;
    }

    /// <summary>
    /// An iterator, so ModsCached is read when the caller enumerates it, not when it is called. The
    /// first entry leads to this page and each add-on gets an entry that opens its settings.
    /// </summary>
    public override IEnumerable<MenuSearchEntry> SearchEntries()
    {
        yield return new MenuSearchEntry(MenuKitLoc.T("menu.mods"), MenuKitLoc.T("menu.mods"), () => _rt.GoTo(this));
        var mods = ModConfigCatalog.ModsCached;
        for (int i = 0; i < mods.Count; i++)
        {
            var mod = mods[i];
            // Because mod is declared inside the loop, each lambda captures its own add-on rather
            // than the last one in the list.
            yield return new MenuSearchEntry(mod.DisplayName, MenuKitLoc.T("menu.mods") + " / " + mod.DisplayName,
                () => _rt.Stack.Push(new ModSettingsPage(_rt, mod)));
        }
    }
}
