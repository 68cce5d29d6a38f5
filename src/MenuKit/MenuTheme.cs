/*
 * Holds a theme's palette and corner radii. The constructor fills in the supplied colours and
 * derives opaque top bar, sidebar and status bar colours by blending Panel and PanelAlt. The glass
 * fields are not set by the constructor, so Glass stays false until it is set afterwards.
 */
using UnityEngine;
using RepoManagerMod.Core;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// Color palette for the menu. Accents drive badges and active nav markers;
    /// sidebar, top bar and status bar colors are derived from the panel colors.
    /// </summary>
    public sealed class MenuTheme
    {
        public MenuThemeId Id;
        public string NameKey;
        public Color Backdrop;
        public Color Panel;
        public Color PanelAlt;
        public Color Card;
        public Color Border;
        public Color Text;
        public Color Muted;
        public Color Accent;
        public Color Danger;
        public Color Success;
        public Color Sidebar;
        public Color TopBar;
        public Color StatusBar;
        public float PanelRadius;
        public float CardRadius;
        /// <summary>Frosted glass for themed panels (sidebar/topbar/statusbar/page card).</summary>
        public bool Glass;
        public Color GlassTop;
        public Color GlassBottom;
        public Color GlassEdge;
        public Color GlassEdge2;
        public Color GlassGlow;

        public MenuTheme(MenuThemeId id, string nameKey, Color backdrop, Color panel, Color panelAlt, Color card,
            Color border, Color text, Color muted, Color accent, Color danger, Color success,
            float panelRadius = 12f, float cardRadius = 8f)
        {
            Id = id; NameKey = nameKey;
            Backdrop = backdrop; Panel = panel; PanelAlt = panelAlt; Card = card; Border = border;
            Text = text; Muted = muted; Accent = accent; Danger = danger; Success = success;
            PanelRadius = panelRadius; CardRadius = cardRadius;
            // derived chrome surfaces: sidebar = panel blend, topbar/status = neutral blends
            TopBar = Mix(PanelAlt, Panel, 0.35f);
            // Each derived colour lies between the two panel colours: Sidebar is 45% of the way
            // from Panel toward PanelAlt, StatusBar 65%, and TopBar 35% from PanelAlt toward
            // Panel.
            Sidebar = Mix(Panel, PanelAlt, 0.45f);
            StatusBar = Mix(Panel, PanelAlt, 0.65f);
            // Alpha is forced to 1 so the chrome stays opaque even when the panel colours are
            // translucent.
            Sidebar.a = 1f; TopBar.a = 1f; StatusBar.a = 1f;
        }

        internal static Color Mix(Color a, Color b, float t)
        {
            // t is clamped to 0..1, so 1.5 returns b; every channel, alpha included, is
            // interpolated linearly.
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }
}
