/*
 * Draws the about page as one top-down column: a header, five localized feature bullets, a
 * divider, two captions and a button back to the home page. A running y offset grows after each
 * element, and every size is multiplied by the widget scale.
 */
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    internal sealed class AboutPage : MenuKitPage
    {
        private readonly MenuKitRuntime _rt;
        public AboutPage(MenuKitRuntime rt) { _rt = rt; }
        public override string Id { get { return "about"; } }
        public override string TitleKey { get { return "menu.about"; } }
        public override int NavOrder { get { return 60; } }
        public override string NavGlyph { get { return "○"; } }

        public override void Draw(Rect content)
        {
            float s = MenuKitWidgets.Scale;
            float y = content.y;
            MenuKitWidgets.PageHeader(new Rect(content.x, y, content.width, 78f * s), MenuKitLoc.T("menu.about"), MenuKitLoc.T("menu.about.desc"), IsHighlighted);
            y += 94f * s;

            // Each entry is a localization key. The bullet prefix is added when drawing, so
            // translations hold only the text.
            string[] lines = { "menu.about.feature1", "menu.about.feature2", "menu.about.feature3", "menu.about.feature4", "menu.about.feature5" };
            for (int i = 0; i < lines.Length; i++)
            {
                MenuKitWidgets.Label(new Rect(content.x, y, content.width, 24f * s), "•  " + MenuKitLoc.T(lines[i]), false);
                y += 28f * s;
            }
            y += 8f * s;
            MenuKitWidgets.Divider(new Rect(content.x, y, content.width, 1));
            y += 14f * s;
            // Formatted from the runtime's current menu and quick keys on every draw, so a rebound
            // key shows on the next frame.
            MenuKitWidgets.Caption(new Rect(content.x, y, content.width, 24f * s), MenuKitLoc.T("menu.about.hotkeys", _rt.MenuKey, _rt.QuickKey));
            y += 24f * s;
            MenuKitWidgets.Caption(new Rect(content.x, y, content.width, 24f * s), "RepoManagerMod 3.2.0  ·  " + Plugin.Guid);
            y += 34f * s;
            if (MenuKitWidgets.Button(new Rect(content.x, y, 180f * s, 30f * s), MenuKitLoc.T("menu.home"), true, true)) _rt.Navigate(_rt.Stack.Find("home"));
        }
    }
}
