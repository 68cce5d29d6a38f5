/*
 * Builds one set of IMGUI styles per theme and scale and hands it out through Get, which caches it
 * under a combined integer key so later calls reuse the same skin and textures. The constructor
 * clamps the scale, derives the base font size, and fills every public style field through small
 * factory helpers that take their backgrounds from Rounded or GlassTexture. Those two generators
 * share a static texture cache keyed by size or radius and hex colour, so styles with matching
 * shape and colour share one Texture2D. The lazily created Font is shared by every instance. The
 * constructor reads GUI.skin, so the first Get for a key has to run where GUI.skin is accessible,
 * such as inside OnGUI.
 */
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    public sealed class MenuKitStyles
    {
        /// <summary>
        /// Null until the Font getter first succeeds; shared by all instances.
        /// </summary>
        private static Font _font;
        /// <summary>
        /// Holds both rounded and glass textures; entries are never removed, so it grows with each
        /// distinct size and colour combination.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Texture2D> TexCache = new System.Collections.Generic.Dictionary<string, Texture2D>();
        /// <summary>
        /// Maps the key built in Get to finished style sets; entries are never removed.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, MenuKitStyles> Cache = new System.Collections.Generic.Dictionary<int, MenuKitStyles>();

        public readonly MenuTheme Theme;
        public readonly GUISkin Skin;
        public readonly int FontSize;
        /// <summary>
        /// Scale after clamping; Pad and every radius and size calculation multiply by this value,
        /// never by the raw argument.
        /// </summary>
        private readonly float _scale;

        public GUIStyle Panel, PanelAlt, Card, CardHover, Border;
        public GUIStyle Button, ButtonHover, AccentButton, DangerButton;
        public GUIStyle Label, Muted, Title, Subtitle, TextField;
        public GUIStyle Breadcrumb, BreadcrumbActive, Scroll, Tooltip;
        public GUIStyle NavItem, NavItemActive, NavGlyph;
        public GUIStyle NavGlyphActive, TopTitle;
        public GUIStyle Caption, CaptionRight;   // 辅助说明/右侧辅助文本
        public GUIStyle Badge, BadgeAccent;      // 状态徽标
        public GUIStyle Row, RowActive;          // 列表行
        public GUIStyle Star, IconButton;        // 列表右侧图标
        public GUIStyle StatValue, StatLabel;    // 统计卡数字 / 标签
        public GUIStyle Divider;                 // 分隔线
        public GUIStyle SliderTrack, SliderThumb;  // 滑块
        public GUIStyle GlassWindow, GlassCard;

        public static Font Font
        {
            get
            {
                // Only a non-null font ends the lookup, so if both the OS font and the fallback
                // come back null, the next access tries again.
                if (_font != null) return _font;
                try { _font = Font.CreateDynamicFontFromOSFont(new[] { "Microsoft YaHei", "Microsoft YaHei UI", "SimHei", "Noto Sans CJK SC", "Arial" }, 16); }
                catch { _font = GUI.skin != null ? GUI.skin.font : null; }
                return _font;
            }
        }

        public static MenuKitStyles Get(MenuThemeId id, float scale)
        {
            // Example: theme id 2 at scale 1.25 gives 2000 + 125 = 2125. The scale is rounded to
            // hundredths here, before clamping, so 1.254 and 1.25 share one entry.
            var key = (int)id * 1000 + Mathf.RoundToInt(scale * 100f);
            if (Cache.TryGetValue(key, out var cached)) return cached;
            var styles = new MenuKitStyles(MenuThemes.Get(id), scale);
            Cache[key] = styles;
            return styles;
        }

        private MenuKitStyles(MenuTheme theme, float scale)
        {
            Theme = theme;
            // Example: a scale of 1.5 gives FontSize round(21.0) = 21; a scale of 3 is treated as
            // 2.6, giving 36.
            _scale = Mathf.Clamp(scale, 0.75f, 2.6f);
            FontSize = Mathf.RoundToInt(14 * _scale);
            Skin = ScriptableObject.CreateInstance<GUISkin>();
            Skin.name = "MenuKitSkin_" + theme.Id + "_" + _scale;
            Skin.font = Font;
            // Radius 0 makes Style fall back to a 2 px texture; the label style gets no background
            // because its colour is fully transparent.
            Skin.box = Style("box", theme.Panel, 0);
            Skin.label = Style("label", Color.clear, 0);
            Skin.button = Style("button", theme.PanelAlt, 0);
            Skin.textField = Style("text", theme.PanelAlt, 0);
            Skin.horizontalSlider = Style("slider", theme.PanelAlt, 0);
            Skin.horizontalSliderThumb = Style("thumb", theme.Accent, 0);
            // Scroll styles are copies of the active default skin's styles, not generated from the
            // theme.
            Skin.verticalScrollbar = new GUIStyle(GUI.skin.verticalScrollbar);
            Skin.horizontalScrollbar = new GUIStyle(GUI.skin.horizontalScrollbar);
            Skin.scrollView = new GUIStyle(GUI.skin.scrollView);

            Panel = Box(theme.Panel, theme.PanelRadius);
            PanelAlt = Box(theme.PanelAlt, theme.CardRadius);
            Card = Box(theme.Card, theme.CardRadius);
            // Hover cards move the card colour 10% of the way toward the accent.
            CardHover = Box(Mix(theme.Card, theme.Accent, 0.10f), theme.CardRadius);
            Border = Box(theme.Border, theme.CardRadius);
            Button = ButtonStyle(theme.PanelAlt, theme.Text, false);
            ButtonHover = ButtonStyle(Lighten(theme.PanelAlt), theme.Text, false);
            // BestOn picks near-black or white text from the fill's brightness, so accent and
            // danger labels stay readable on any theme.
            AccentButton = ButtonStyle(theme.Accent, BestOn(theme.Accent), true);
            DangerButton = ButtonStyle(theme.Danger, BestOn(theme.Danger), true);
            Label = TextStyle(theme.Text, FontSize, false);
            // The floor keeps small scales legible: at scale 0.75 FontSize is 11, and 11 - 2 = 9
            // is raised back to 11.
            Muted = TextStyle(theme.Muted, Mathf.Max(11, FontSize - 2), false);
            Title = TextStyle(theme.Text, Mathf.RoundToInt(FontSize * 1.45f), true);
            Subtitle = TextStyle(theme.Muted, FontSize, false);
            Caption = TextStyle(theme.Muted, Mathf.Max(10, FontSize - 3), false);
            // Same as Caption except for the right alignment set after construction.
            CaptionRight = TextStyle(theme.Muted, Mathf.Max(10, FontSize - 3), false); CaptionRight.alignment = TextAnchor.UpperRight;
            TextField = TextFieldStyle(theme);
            Breadcrumb = ButtonStyle(Color.clear, theme.Muted, false);
            BreadcrumbActive = ButtonStyle(Color.clear, theme.Text, false);
            Scroll = new GUIStyle(GUI.skin.verticalScrollbar);
            Tooltip = Box(theme.PanelAlt, theme.CardRadius);
            Tooltip.padding = new RectOffset(Pad(8), Pad(8), Pad(5), Pad(5));
            Tooltip.wordWrap = true;
            NavItem = TabStyle(Color.clear, theme.Muted, TextAnchor.MiddleLeft, 8, false);
            // The active nav item uses the accent colour at 16% alpha, so the panel beneath shows
            // through.
            NavItemActive = TabStyle(new Color(theme.Accent.r, theme.Accent.g, theme.Accent.b, 0.16f), theme.Text, TextAnchor.MiddleLeft, 8, true);
            NavItem.richText = true;
            NavItemActive.richText = true;
            NavGlyph = TextStyle(theme.Muted, FontSize, false);
            NavGlyphActive = TextStyle(theme.Accent, FontSize, true);
            TopTitle = TextStyle(theme.Text, Mathf.RoundToInt(FontSize * 1.05f), true);
            Badge = BadgeStyle(theme.PanelAlt, theme.Muted);
            BadgeAccent = BadgeStyle(new Color(theme.Accent.r, theme.Accent.g, theme.Accent.b, 0.18f), theme.Accent);
            // The theme's card radius is rounded to whole units here, then scaled again inside
            // TabStyle.
            Row = TabStyle(theme.Card, theme.Text, TextAnchor.MiddleLeft, Mathf.RoundToInt(theme.CardRadius), false);
            RowActive = TabStyle(Mix(theme.Card, theme.Accent, 0.14f), theme.Text, TextAnchor.MiddleLeft, Mathf.RoundToInt(theme.CardRadius), false);
            Star = TabStyle(Color.clear, Color.white, TextAnchor.MiddleCenter, 6, false);
            IconButton = TabStyle(Color.clear, theme.Muted, TextAnchor.MiddleCenter, 6, false);
            StatValue = TextStyle(theme.Text, Mathf.RoundToInt(FontSize * 1.9f), true);
            StatLabel = TextStyle(theme.Muted, Mathf.Max(10, FontSize - 2), false);
            // A 1-unit radius still yields a texture of at least 8 px, since Rounded clamps its
            // size.
            Divider = Box(theme.Border, 1f);
            // At scale 1 the track texture has radius 3 and the track is 6 px tall; the Max keeps
            // it at least 4 px when scaled down.
            SliderTrack = new GUIStyle(); SliderTrack.normal.background = Rounded(Mathf.RoundToInt(3 * _scale), theme.PanelAlt);
            SliderTrack.fixedHeight = Mathf.Max(4, Mathf.RoundToInt(6 * _scale));
            SliderThumb = new GUIStyle(); SliderThumb.normal.background = Rounded(Mathf.RoundToInt(7 * _scale), theme.Accent);
            SliderThumb.fixedWidth = Mathf.RoundToInt(14 * _scale); SliderThumb.fixedHeight = Mathf.RoundToInt(14 * _scale);
            // Without a glass theme both glass fields stay null.
            if (theme.Glass)
            {
                GlassWindow = GlassStyleFor(Mathf.RoundToInt(theme.PanelRadius * _scale), theme.Panel);
                GlassCard = GlassStyleFor(Mathf.RoundToInt(theme.CardRadius * _scale), theme.Card);
            }
        }

        /// <summary>
        /// Per-instance cache of glass styles, keyed by clamped radius and body colour.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, GUIStyle> _glassByKey = new System.Collections.Generic.Dictionary<string, GUIStyle>();
        public GUIStyle GlassStyleFor(int radius, Color body)
        {
            // Returns null rather than a plain style, so callers must check the result when the
            // theme is not glass.
            if (!Theme.Glass) return null;
            radius = Mathf.Clamp(radius, 4, 40);
            var key = radius + "_" + ColorKey(body);
            if (_glassByKey.TryGetValue(key, out var cached)) return cached;
            var style = new GUIStyle { name = "mk_glass_" + key };
            style.normal.background = GlassTexture(radius, body, Theme.GlassTop, Theme.GlassBottom, Theme.GlassEdge, Theme.GlassEdge2);
            // 九宫边距必须大于实际渲染圆角，否则边框会被拉伸。
            int border = radius + 3;
            // Example: radius 12 gives a 34 px texture and a 15 px nine-slice border on each side,
            // leaving the middle 4 px to stretch.
            style.border = new RectOffset(border, border, border, border);
            _glassByKey[key] = style;
            return style;
        }

        public static Texture2D GlassTexture(int radius, Color body, Color top, Color bottom, Color edge, Color edge2)
        {
            // Example: radius 12 gives 34; radius 4 would give 18, which is raised to 30; the cap
            // of 160 is reached from radius 75.
            int size = Mathf.Clamp(radius * 2 + 10, 30, 160);
            string key = "mk_glass_" + radius + "_" + ColorKey(body) + ColorKey(top) + ColorKey(bottom) + ColorKey(edge) + ColorKey(edge2);
            if (TexCache.TryGetValue(key, out var cached)) return cached;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            var pixels = new Color[size * size];
            float r = Mathf.Clamp(radius, 2f, size / 2f);
            // The highlight band is 20% of the radius but never under 1.6 px; radius 12 gives a
            // 2.4 px band.
            float rim = Mathf.Max(1.6f, radius * 0.20f);
            float n = size - 1f;

            for (int y = 0; y < size; y++)
            {
                // depth is 1 on the first pixel row and falls to 0 on the last; the 1.45 power
                // makes it fall faster near the first row.
                float v = y / n;
                float depth = Mathf.Pow(1f - v, 1.45f);
                for (int x = 0; x < size; x++)
                {
                    // Clamping finds the nearest point of the rectangle inset by r, so d is 0
                    // inside it and grows only around the rounded border.
                    float cx = Mathf.Clamp(x, r, n - r), cy = Mathf.Clamp(y, r, n - r);
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(cx, cy));
                    // Coverage stays 1 until d reaches r and drops to 0 at r + 1, giving a
                    // one-pixel anti-aliased outline.
                    float coverage = Mathf.Clamp01(r - d + 1f);
                    // edgeDist is how far the pixel lies inside the rounded outline, 0 on or
                    // beyond it.
                    float edgeDist = Mathf.Max(0f, r - d);

                    Color c = Color.Lerp(bottom, top, depth);
                    // 保持原菜单主色可辨识，只在玻璃层叠加透明度与边缘高光。
                    c = new Color(c.r * .55f + body.r * .45f, c.g * .55f + body.g * .45f, c.b * .55f + body.b * .45f, c.a * .65f + body.a * .35f);
                    // The rim colour varies only with x, shading from edge on the first column to
                    // edge2 on the last.
                    Color rimColor = Color.Lerp(edge, edge2, x / n);
                    // Full strength on the outline, fading to 0 at rim pixels inward, then
                    // weighted between 0.45 and 1 by depth. Example: rim 2.4, edgeDist 1.2 and
                    // depth 0 give 0.5 × 0.45 = 0.225.
                    float rimIntensity = Mathf.Clamp01(1f - edgeDist / rim) * (.45f + .55f * depth);
                    c = Color.Lerp(c, rimColor, rimIntensity * .92f);
                    // Multiplying alpha last cuts the corners without changing the colour.
                    c.a *= coverage;
                    pixels[y * size + x] = c;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            TexCache[key] = tex;
            return tex;
        }
        /// <summary>
        /// Example: Pad(10) at scale 1.5 is 15.
        /// </summary>
        private int Pad(int v) { return Mathf.RoundToInt(v * _scale); }
        private GUIStyle Style(string name, Color bg, int radius)
        {
            var s = new GUIStyle { name = name, font = Font, fontSize = FontSize, normal = { textColor = Color.white } };
            // Fully transparent colours get no texture at all, leaving the state background empty.
            if (bg.a > 0f) s.normal.background = Rounded(radius <= 0 ? 2 : radius, bg);
            return s;
        }
        private GUIStyle Box(Color color, float radius)
        {
            // The nine-slice border is a fixed 8 px whatever the radius, while the texture radius
            // follows the scale.
            return new GUIStyle { normal = { background = Rounded(Mathf.RoundToInt(radius * _scale), color) }, border = new RectOffset(8, 8, 8, 8) };
        }
        private GUIStyle ButtonStyle(Color bg, Color text, bool bold)
        {
            var s = new GUIStyle
            {
                font = Font,
                fontSize = FontSize,
                fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                alignment = TextAnchor.MiddleCenter
            };
            // Normal, hover and active each use their own cached texture; hover is lighter and
            // pressed is darker than the base colour.
            s.normal.background = Rounded(Mathf.RoundToInt(6 * _scale), bg);
            s.hover.background = Rounded(Mathf.RoundToInt(6 * _scale), Lighten(bg));
            s.active.background = Rounded(Mathf.RoundToInt(6 * _scale), Darken(bg));
            s.normal.textColor = text; s.hover.textColor = text; s.active.textColor = text;
            s.padding = new RectOffset(Pad(10), Pad(10), Pad(5), Pad(5));
            return s;
        }
        private GUIStyle TabStyle(Color bg, Color text, TextAnchor align, int radius, bool bold)
        {
            var s = new GUIStyle { font = Font, fontSize = FontSize, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, alignment = align };
            // Only the normal text colour follows the argument; hover and pressed always use the
            // theme text colour.
            s.normal.textColor = text; s.hover.textColor = Theme.Text; s.active.textColor = Theme.Text;
            if (bg.a > 0f) s.normal.background = Rounded(Mathf.RoundToInt(radius * _scale), bg);
            // Hover and pressed tints are always set, as the theme text colour at 6% and 10%
            // alpha, even when the normal state has no background.
            s.hover.background = Rounded(Mathf.RoundToInt(radius * _scale), new Color(Theme.Text.r, Theme.Text.g, Theme.Text.b, 0.06f));
            s.active.background = Rounded(Mathf.RoundToInt(radius * _scale), new Color(Theme.Text.r, Theme.Text.g, Theme.Text.b, 0.10f));
            s.padding = new RectOffset(Pad(10), Pad(8), Pad(4), Pad(4));
            return s;
        }
        private GUIStyle BadgeStyle(Color bg, Color text)
        {
            return new GUIStyle { font = Font, fontSize = Mathf.Max(10, FontSize - 3), alignment = TextAnchor.MiddleCenter,
                normal = { background = Rounded(Mathf.RoundToInt(9 * _scale), bg), textColor = text },
                padding = new RectOffset(Pad(8), Pad(8), Pad(2), Pad(2)) };
        }
        private GUIStyle TextStyle(Color color, int size, bool bold)
        {
            // Word wrap and rich text are on for every text style, so markup in labels is
            // interpreted.
            return new GUIStyle { font = Font, fontSize = size, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, normal = { textColor = color }, wordWrap = true, richText = true };
        }
        private GUIStyle TextFieldStyle(MenuTheme theme)
        {
            var s = new GUIStyle { font = Font, fontSize = FontSize };
            s.normal.background = Rounded(Mathf.RoundToInt(6 * _scale), theme.PanelAlt);
            s.focused.background = Rounded(Mathf.RoundToInt(6 * _scale), Lighten(theme.PanelAlt));
            s.normal.textColor = theme.Text; s.focused.textColor = theme.Text;
            s.padding = new RectOffset(Pad(8), Pad(8), Pad(5), Pad(5));
            return s;
        }
        public static Texture2D Rounded(int radius, Color color)
        {
            // Returned textures are shared through the cache, so a caller that edits one changes
            // every style using it.
            string key = "mk_rr_" + radius + "_" + ColorKey(color);
            if (TexCache.TryGetValue(key, out var cached)) return cached;
            // Example: radius 6 gives a 24 px texture; any radius from 24 up is capped at 96 px.
            int size = Mathf.Clamp(radius * 4, 8, 96);
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            var pixels = new Color[size * size];
            float r = Mathf.Clamp(radius, 1, size / 2f);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float alpha = 1f; float cx = -1, cy = -1;
                    // Only pixels inside one of the four corner squares get a corner centre; every
                    // other pixel keeps alpha 1.
                    if (x < r && y < r) { cx = r; cy = r; } else if (x > size - r && y < r) { cx = size - r; cy = r; }
                    else if (x < r && y > size - r) { cx = r; cy = size - r; } else if (x > size - r && y > size - r) { cx = size - r; cy = size - r; }
                    // Centres are always at least 1, so a negative cx marks a pixel with no corner
                    // to measure.
                    if (cx >= 0) { float d = Vector2.Distance(new Vector2(x, y), new Vector2(cx, cy)); alpha = Mathf.Clamp01(r - d + 1f); }
                    pixels[y * size + x] = new Color(color.r, color.g, color.b, color.a * alpha);
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            TexCache[key] = tex;
            return tex;
        }
        /// <summary>
        /// Each channel is truncated to two hex digits, so (1, 0.5, 0, 1) becomes FF7F00FF and
        /// colours closer than 1/255 share a key.
        /// </summary>
        private static string ColorKey(Color c) { return ((int)(c.r * 255)).ToString("X2") + ((int)(c.g * 255)).ToString("X2") + ((int)(c.b * 255)).ToString("X2") + ((int)(c.a * 255)).ToString("X2"); }
        /// <summary>
        /// Alpha is left as it is, so lightening a transparent colour still gives a transparent
        /// colour.
        /// </summary>
        public static Color Lighten(Color c) { float a = 0.12f; return new Color(Mathf.Clamp01(c.r + a), Mathf.Clamp01(c.g + a), Mathf.Clamp01(c.b + a), c.a); }
        public static Color Darken(Color c) { float a = 0.10f; return new Color(Mathf.Clamp01(c.r - a), Mathf.Clamp01(c.g - a), Mathf.Clamp01(c.b - a), c.a); }
        /// <summary>
        /// Plain linear blend of all four channels, with t limited to 0 to 1.
        /// </summary>
        public static Color Mix(Color a, Color b, float t) { t = Mathf.Clamp01(t); return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }
        /// <summary>
        /// Weighted brightness: pure yellow scores 0.886 and gets dark text, pure red scores 0.299
        /// and gets white.
        /// </summary>
        public static Color BestOn(Color bg) { float luma = bg.r * 0.299f + bg.g * 0.587f + bg.b * 0.114f; return luma > 0.62f ? new Color(0.08f, 0.09f, 0.10f, 1f) : Color.white; }
    }
}
