/*
 * Holds a fixed table of ten colour themes keyed by MenuThemeId and hands them out by id, falling
 * back to Graphite. Each theme is built once when the class is first used, from hex colour strings
 * plus a separate alpha. A stored setting string goes through Parse to become an id, and Get turns
 * that id into a MenuTheme. Glass themes set extra gradient, edge, glow and bar colours on top of
 * the ten base colours that every theme has.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// 菜单主题表：每套主题的配色与圆角。
    /// </summary>
    public static class MenuThemes
    {
        /// <summary>
        /// Built once and only read after that. The six plain themes pass their ten colours by
        /// position in the same order that the glass entries name them: backdrop, panel, panelAlt, card,
        /// border, text, muted, accent, danger, success. The glass entries also set a 14/10
        /// corner radius instead of 12/8, and use object initialisers to add the Glass flag and
        /// their extra colours.
        /// </summary>
        static readonly Dictionary<MenuThemeId, MenuTheme> Map = new Dictionary<MenuThemeId, MenuTheme>
        {
            [MenuThemeId.Graphite] = new MenuTheme(MenuThemeId.Graphite,
                "theme.graphite",
                Hex("#0B1116", 0.72f), Hex("#111A21", 0.98f), Hex("#18242D", 1f), Hex("#1D2B35", 1f),
                Hex("#3A5363", 1f), Hex("#EAF3F8", 1f), Hex("#91A7B5", 1f),
                Hex("#FF5A36", 1f), Hex("#FF5F6D", 1f), Hex("#65D38B", 1f),
                panelRadius: 12, cardRadius: 8),

            [MenuThemeId.Light] = new MenuTheme(MenuThemeId.Light,
                "theme.light",
                Hex("#1A2228", 0.45f), Hex("#F4F7F9", 0.98f), Hex("#E7EEF3", 1f), Hex("#FFFFFF", 1f),
                Hex("#B9C9D4", 1f), Hex("#15242F", 1f), Hex("#5A7180", 1f),
                Hex("#D94824", 1f), Hex("#C22B38", 1f), Hex("#1F8A4C", 1f),
                panelRadius: 12, cardRadius: 8),

            [MenuThemeId.HighContrast] = new MenuTheme(MenuThemeId.HighContrast,
                "theme.highContrast",
                Hex("#000000", 0.82f), Hex("#000000", 1f), Hex("#101010", 1f), Hex("#161616", 1f),
                Hex("#FFFFFF", 1f), Hex("#FFFFFF", 1f), Hex("#C8C8C8", 1f),
                Hex("#FFD400", 1f), Hex("#FF4D4D", 1f), Hex("#47FF8A", 1f),
                panelRadius: 12, cardRadius: 8),

            [MenuThemeId.Ocean] = new MenuTheme(MenuThemeId.Ocean,
                "theme.ocean",
                Hex("#04121A", 0.72f), Hex("#0A2430", 0.98f), Hex("#0F3542", 1f), Hex("#123F4D", 1f),
                Hex("#2D7186", 1f), Hex("#E6FBFF", 1f), Hex("#8AC4D4", 1f),
                Hex("#4FE3C1", 1f), Hex("#FF6B6B", 1f), Hex("#7BEFA1", 1f),
                panelRadius: 12, cardRadius: 8),

            [MenuThemeId.Amber] = new MenuTheme(MenuThemeId.Amber,
                "theme.amber",
                Hex("#161006", 0.74f), Hex("#241A0B", 0.98f), Hex("#33240F", 1f), Hex("#3D2C14", 1f),
                Hex("#7A5A21", 1f), Hex("#FFF6E0", 1f), Hex("#C9B184", 1f),
                Hex("#FFB02E", 1f), Hex("#FF5A46", 1f), Hex("#9BD97A", 1f),
                panelRadius: 12, cardRadius: 8),

            [MenuThemeId.Violet] = new MenuTheme(MenuThemeId.Violet,
                "theme.violet",
                Hex("#100A18", 0.74f), Hex("#1B1128", 0.98f), Hex("#271A38", 1f), Hex("#302145", 1f),
                Hex("#5D3F7C", 1f), Hex("#F4ECFF", 1f), Hex("#B9A6CC", 1f),
                Hex("#D98CFF", 1f), Hex("#FF5F8F", 1f), Hex("#71E0B0", 1f),
                panelRadius: 12, cardRadius: 8),

            /// 樱花玻璃：淡粉玻璃面板 + 深棕正文 + 樱花粉强调。
            [MenuThemeId.Sakura] = new MenuTheme(MenuThemeId.Sakura,
                "theme.sakura",
                backdrop: Hex("#2B1620", 0.45f), panel: Hex("#FFDCE9", 0.58f), panelAlt: Hex("#FFF0F6", 0.46f), card: Hex("#FFFFFF", 0.30f),
                border: Hex("#FFC4D8", 0.55f), text: Hex("#3B1F2B", 1f), muted: Hex("#6B4557", 1f),
                accent: Hex("#FF7EA8", 1f), danger: Hex("#E23E5F", 1f), success: Hex("#2FA871", 1f),
                panelRadius: 14, cardRadius: 10)
            {
                Glass = true,
                GlassTop = Hex("#FFFFFF", 0.40f), GlassBottom = Hex("#FFD9E6", 0.26f),
                GlassEdge = Hex("#FFFFFF", 0.85f), GlassEdge2 = Hex("#FFC7DC", 0.55f),
                GlassGlow = Hex("#FF9CC2", 0.30f),
                TopBar = Hex("#FFE9F1", 0.46f), Sidebar = Hex("#FFE3EE", 0.34f),
                StatusBar = Hex("#FFE9F1", 0.42f),
            },
            /// 流金玻璃：暗琥珀面板 + 米金正文 + 流金强调。
            [MenuThemeId.Gold] = new MenuTheme(MenuThemeId.Gold,
                "theme.gold",
                backdrop: Hex("#1A1206", 0.46f), panel: Hex("#241A0A", 0.66f), panelAlt: Hex("#33240F", 0.58f), card: Hex("#3E2C12", 0.36f),
                border: Hex("#D8B25A", 0.50f), text: Hex("#FFF3D2", 1f), muted: Hex("#D5B87E", 1f),
                accent: Hex("#F3C24F", 1f), danger: Hex("#FF6A57", 1f), success: Hex("#93D47A", 1f),
                panelRadius: 14, cardRadius: 10)
            {
                Glass = true,
                GlassTop = Hex("#FFE7A8", 0.26f), GlassBottom = Hex("#5A400F", 0.20f),
                GlassEdge = Hex("#FFDD8E", 0.80f), GlassEdge2 = Hex("#C79A34", 0.55f),
                GlassGlow = Hex("#FFB53C", 0.30f),
                TopBar = Hex("#2E210C", 0.58f), Sidebar = Hex("#1E1608", 0.46f),
                StatusBar = Hex("#2A1E0C", 0.52f),
            },
            /// 极光玻璃：靛紫雾面板 + 冷白正文 + 紫蓝强调。
            [MenuThemeId.Aurora] = new MenuTheme(MenuThemeId.Aurora,
                "theme.aurora",
                backdrop: Hex("#0A0A1E", 0.46f), panel: Hex("#171030", 0.62f), panelAlt: Hex("#221746", 0.54f), card: Hex("#2C1F58", 0.34f),
                border: Hex("#8E7BFF", 0.45f), text: Hex("#F3EFFF", 1f), muted: Hex("#B4A9DE", 1f),
                accent: Hex("#8E7BFF", 1f), danger: Hex("#FF5E8A", 1f), success: Hex("#5FE3B0", 1f),
                panelRadius: 14, cardRadius: 10)
            {
                Glass = true,
                GlassTop = Hex("#6FF0FF", 0.22f), GlassBottom = Hex("#3A1E6E", 0.22f),
                GlassEdge = Hex("#CBA6FF", 0.80f), GlassEdge2 = Hex("#6FE9FF", 0.70f),
                GlassGlow = Hex("#7C5CFF", 0.36f),
                TopBar = Hex("#1E1440", 0.54f), Sidebar = Hex("#140E2A", 0.44f),
                StatusBar = Hex("#1B1238", 0.50f),
            },
            /// 水晶玻璃：浅蓝玻璃面板 + 深钢蓝正文 + 冰蓝强调。
            /// 浅色底用深色字反而最干净。
            [MenuThemeId.Crystal] = new MenuTheme(MenuThemeId.Crystal,
                "theme.crystal",
                backdrop: Hex("#071018", 0.40f), panel: Hex("#E6F6FF", 0.50f), panelAlt: Hex("#F2FBFF", 0.40f), card: Hex("#FFFFFF", 0.26f),
                border: Hex("#BFE4F7", 0.50f), text: Hex("#0B2735", 1f), muted: Hex("#47697B", 1f),
                accent: Hex("#1FA9DF", 1f), danger: Hex("#D93B4E", 1f), success: Hex("#1E9C68", 1f),
                panelRadius: 14, cardRadius: 10)
            {
                Glass = true,
                GlassTop = Hex("#FFFFFF", 0.46f), GlassBottom = Hex("#CFEFFF", 0.22f),
                GlassEdge = Hex("#FFFFFF", 0.90f), GlassEdge2 = Hex("#A9DBF5", 0.60f),
                GlassGlow = Hex("#8AD8FF", 0.28f),
                TopBar = Hex("#F0FAFF", 0.40f), Sidebar = Hex("#E2F4FF", 0.30f),
                StatusBar = Hex("#ECF9FF", 0.36f),
            },
        };

        /// 全部内置主题。
        public static IEnumerable<MenuTheme> All
        {
            // Gives the dictionary's value collection directly, with no copy or sorting, so
            // callers should not rely on the order.
            get { return Map.Values; }
        }

        /// <summary>
        /// Always returns a theme and never throws: an id with no entry in Map gets the Graphite
        /// theme.
        /// </summary>
        public static MenuTheme Get(MenuThemeId id)
        {
            // TryGetValue keeps a missing id from throwing KeyNotFoundException.
            if (Map.TryGetValue(id, out MenuTheme t)) return t;
            // Graphite is always present in Map, so this indexer cannot fail.
            return Map[MenuThemeId.Graphite];
        }

        /// <summary>
        /// Turns a stored string into a theme id, or gives the caller's fallback when the text does
        /// not parse.
        /// </summary>
        public static MenuThemeId Parse(string value, MenuThemeId fallback)
        {
            // The match ignores case, so "ocean" and "OCEAN" both give Ocean. A null or unknown
            // name gives the fallback. Enum.TryParse also accepts numeric text; if the number has
            // no theme, Get later falls back to Graphite.
            return Enum.TryParse(value, ignoreCase: true, out MenuThemeId id) ? id : fallback;
        }

        /// <summary>
        /// Expects exactly six hex digits, with or without a leading '#'. Alpha comes from the
        /// separate argument, not from the string. A shorter string makes Substring throw.
        /// </summary>
        static Color Hex(string hex, float a = 1f)
        {
            // TrimStart removes every leading '#', so "##112233" also works.
            hex = hex.TrimStart('#');
            // Each pair of digits becomes one 0–1 channel. For example "#FF8000" gives r = 1, g =
            // 128/255 ≈ 0.502, b = 0.
            return new Color(Channel(hex.Substring(0, 2)), Channel(hex.Substring(2, 2)), Channel(hex.Substring(4, 2)), a);
        }

        /// <summary>
        /// Reads a two-digit base-16 byte and scales it to 0–1, so "FF" gives 1 and "00" gives 0.
        /// Bad digits throw FormatException.
        /// </summary>
        static float Channel(string s) => Convert.ToByte(s, 16) / 255f;
    }
}
