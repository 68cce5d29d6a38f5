/*
 * Draws a gallery of demo widgets and keeps their values in fields, so the toggle, slider,
 * dropdown choice and typed text survive between frames while the page object lives. Draw lays
 * everything out top to bottom from the _y offset, which restarts at the top of the content rect
 * on every call. The foldout state lives in the base Collapsed flag and is passed to the runtime
 * when clicked. SearchEntries offers three entries that all open this page.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    internal sealed class ComponentsPage : MenuKitPage
    {
        private readonly MenuKitRuntime _rt;
        public ComponentsPage(MenuKitRuntime rt) { _rt = rt; }
        public override string Id { get { return "components"; } }
        public override string TitleKey { get { return "menu.components"; } }
        public override int NavOrder { get { return 50; } }
        public override string NavGlyph { get { return "▲"; } }

        private bool _on = true;
        private float _slider = 0.35f;
        private int _drop = 0;
        private string _text = "";
        private string _searchText = "";
        private Vector2 _listScroll;
        /// <summary>
        /// Reset at the start of each Draw, so it only carries layout within a single call.
        /// </summary>
        private float _y;

        public override void Draw(Rect content)
        {
            float s = MenuKitWidgets.Scale;
            _y = content.y;
            MenuKitWidgets.PageHeader(new Rect(content.x, _y, content.width, 72f * s), MenuKitLoc.T("menu.components"), MenuKitLoc.T("menu.components.desc"), IsHighlighted);
            _y += 82f * s;

            // Buttons row.
            MenuKitWidgets.Section(new Rect(content.x, _y, content.width, 22f * s), MenuKitLoc.T("page.components.basic"), false);
            _y += 28f * s;
            if (MenuKitWidgets.Button(new Rect(content.x, _y, 140f * s, 30f * s), MenuKitLoc.T("menu.demoButton"), true, false)) MenuKitWidgets.Toast(MenuKitLoc.T("menu.demoClicked"), 3f);
            if (MenuKitWidgets.Button(new Rect(content.x + 152f * s, _y, 140f * s, 30f * s), MenuKitLoc.T("menu.testToast"), true, true)) MenuKitWidgets.Toast(MenuKitLoc.T("menu.testToastText"), 3f);
            _y += 38f * s;
            // By now _y has moved down a row, so subtracting 38 scaled units puts this third
            // button back on the first row. 304 is two steps of 152, each step being a 140-wide
            // button plus a 12 gap.
            if (MenuKitWidgets.Button(new Rect(content.x + 304f * s, _y - 38f * s, 140f * s, 30f * s), MenuKitLoc.T("menu.demoDanger"), true, false, true))
                MenuKitWidgets.ShowModal(MenuKitLoc.T("menu.demoDanger"), MenuKitLoc.T("menu.testModalText"), () => MenuKitWidgets.Toast(MenuKitLoc.T("menu.saved"), 3f));

            MenuKitWidgets.Toggle(new Rect(content.x, _y, 260f * s, 28f * s), MenuKitLoc.T("menu.demoToggle"), ref _on);
            _y += 34f * s;
            // Slider returns the new value, which must be stored back. The range is fixed to 0 to
            // 1.
            _slider = MenuKitWidgets.Slider(new Rect(content.x, _y, content.width, 28f * s), MenuKitLoc.T("menu.demoSlider"), _slider, 0f, 1f);
            _y += 34f * s;
            string[] options = { "A", "B", "C" };
            MenuKitWidgets.Dropdown(new Rect(content.x, _y, content.width, 30f * s), "demo", MenuKitLoc.T("menu.demoDropdown"), options, ref _drop);
            _y += 38f * s;
            _text = MenuKitWidgets.TextField(new Rect(content.x, _y, 320f * s, 28f * s), _text, MenuKitLoc.T("menu.demoInput"), 128);
            _y += 40f * s;

            // Badges / stars.
            MenuKitWidgets.Section(new Rect(content.x, _y, content.width, 22f * s), MenuKitLoc.T("page.components.badges"), false);
            _y += 28f * s;
            MenuKitWidgets.Badge(new Rect(content.x, _y, 90f * s, 22f * s), MenuKitLoc.T("menu.demoBadge"), true);
            MenuKitWidgets.Badge(new Rect(content.x + 96f * s, _y, 90f * s, 22f * s), MenuKitLoc.T("menu.demoBadge2"), false);
            MenuKitWidgets.StarButton(new Rect(content.x + 196f * s, _y, 24f * s, 24f * s), true);
            MenuKitWidgets.StarButton(new Rect(content.x + 224f * s, _y, 24f * s, 24f * s), false);
            _y += 34f * s;

            // Foldout.
            if (GUI.Button(new Rect(content.x, _y, content.width, 28f * s), (Collapsed ? "▶ " : "▼ ") + MenuKitLoc.T("menu.demoFoldout"), MenuKitWidgets.Styles.BreadcrumbActive))
            { Collapsed = !Collapsed; _rt.SetCollapsed(this, Collapsed); }
            _y += 32f * s;
            // When collapsed, the body is skipped and _y does not advance past it, so the list
            // section moves up by the 28 scaled units the body would take.
            if (!Collapsed)
            {
                MenuKitWidgets.Label(new Rect(content.x + 16f * s, _y, content.width - 16f * s, 24f * s), MenuKitLoc.T("menu.demoFoldBody"), true);
                _y += 28f * s;
            }

            // Scrollable list.
            _y += 12f * s;
            MenuKitWidgets.Section(new Rect(content.x, _y, content.width, 22f * s), MenuKitLoc.T("menu.demoList"), false);
            _y += 28f * s;
            _searchText = MenuKitWidgets.TextField(new Rect(content.x, _y, Mathf.Min(320f * s, content.width), 28f * s), _searchText, MenuKitLoc.T("menu.demoSearch"), 128);
            _y += 34f * s;
            // Fills the remaining visible height (the page draws into a tall view, so content.yMax is
            // far below the screen) but never less than 120 scaled units.
            Rect listArea = new Rect(content.x, _y, content.width, Mathf.Max(120f * s, MenuKitWidgets.ViewRect.height - _y));
            const float rowH = 30f;
            // The scroll content is 20 rows of 30, which is 600 units at scale 1. The returned
            // scroll position must be kept for the next frame.
            _listScroll = MenuKitWidgets.ScrollList(listArea, _listScroll, rowH * s * 20, r =>
            {
                for (int i = 0, n = 0; i < 20; i++)
                {
                    // Rows without the search text are skipped. The rest are placed from 0 inside the
                    // scroll area rather than from _y. Each row is 4 units shorter than its step to
                    // leave a gap, and even rows use the normal style while odd rows use the muted one.
                    string text = MenuKitLoc.T("menu.demoList") + " " + (i + 1);
                    if (!text.ToLowerInvariant().Contains(_searchText.ToLowerInvariant())) continue;
                    Rect row = new Rect(r.x, n++ * rowH * s, r.width, (rowH - 4f) * s);
                    GUI.Label(row, text, i % 2 == 0 ? MenuKitWidgets.Styles.Label : MenuKitWidgets.Styles.Muted);
                }
            });
        }

        /// <summary>
        /// Because this is an iterator, the localized texts are looked up each time the sequence is
        /// enumerated, not when the method is called.
        /// </summary>
        public override IEnumerable<MenuSearchEntry> SearchEntries()
        {
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.demoButton"), MenuKitLoc.T("menu.components"), () => _rt.GoTo(this));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.demoToggle"), MenuKitLoc.T("menu.components"), () => _rt.GoTo(this));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.demoList"), MenuKitLoc.T("menu.components"), () => _rt.GoTo(this));
        }
    }
}
