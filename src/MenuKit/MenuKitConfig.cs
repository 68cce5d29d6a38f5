/*
 * Stores the menu's own settings as BepInEx config entries in one section and converts two of them
 * between text and Unity types. Bind creates every entry and must run before any reader or writer,
 * because until then every property is null. Window rectangles are stored as "x,y,w,h" text and
 * read back with a fallback and a minimum size. The collapsed state of pages is kept in one string
 * of "pageId=1" or "pageId=0" pairs joined by ';'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// 菜单框架自己的配置，走 BepInEx ConfigFile。
    /// 主题、缩放、语言、热键、收藏列表、折叠状态和窗口位置都存在 [MenuKit] 段。
    /// </summary>
    public sealed class MenuKitConfig
    {
        private const string Section = "MenuKit";

        public ConfigEntry<KeyCode> MenuKey { get; private set; }
        public ConfigEntry<KeyCode> QuickKey { get; private set; }
        public ConfigEntry<string> Theme { get; private set; }
        public ConfigEntry<float> UiScale { get; private set; }
        public ConfigEntry<string> Language { get; private set; }
        public ConfigEntry<string> LastPage { get; private set; }
        public ConfigEntry<string> WindowRect { get; private set; }
        public ConfigEntry<string> QuickRect { get; private set; }
        public ConfigEntry<string> Favorites { get; private set; }
        public ConfigEntry<string> Collapsed { get; private set; }
        public ConfigEntry<bool> BlockGameInput { get; private set; }
        public ConfigEntry<bool> RememberPage { get; private set; }

        /// <summary>
        /// Each Bind call returns the entry the file already holds for that section and key, or
        /// creates it with the given default. The keys and descriptions are Chinese text, so
        /// renaming one gives the setting a new key, and a value saved under the old key is no
        /// longer read.
        /// </summary>
        public void Bind(ConfigFile file)
        {
            MenuKey = file.Bind(Section, "菜单键", KeyCode.F6,
                "打开/关闭 MenuKit 的按键。支持键盘键和鼠标侧键。");
            QuickKey = file.Bind(Section, "快速面板键", KeyCode.F7,
                "打开/关闭快速面板的按键（收藏项 + 最近修改 + 全局搜索）。");
            Theme = file.Bind(Section, "主题", MenuThemeId.Graphite.ToString(),
                "Graphite / Light / HighContrast / Ocean / Amber / Violet");
            UiScale = file.Bind(Section, "界面缩放", 1f, "在按分辨率自动缩放的基础上再乘以该值（0.75~2.0）。");
            Language = file.Bind(Section, "语言", MenuKitLoc.Zh, "zh / en；新增语言只需增加字典。");
            LastPage = file.Bind(Section, "上次页面", "home", "关闭时记住的页面 Id。");
            WindowRect = file.Bind(Section, "窗口位置", "", "x,y,w,h；空 = 自动居中。");
            QuickRect = file.Bind(Section, "快速面板位置", "", "x,y,w,h；空 = 靠右侧居中。");
            Favorites = file.Bind(Section, "收藏项", "", "收藏的配置项，格式 guid␟section␟key；请勿手工改。");
            Collapsed = file.Bind(Section, "折叠状态", "", "页面折叠状态序列化，请勿手工改。");
            BlockGameInput = file.Bind(Section, "屏蔽游戏输入", true,
                "菜单打开时禁用游戏 Player 输入映射；关闭后仍会接管光标。");
            RememberPage = file.Bind(Section, "打开时回到上次页面", true, "关闭菜单后再打开，是否回到上次停留的页面。");
        }

        public Rect ReadWindow(Rect fallback) => ReadRect(WindowRect.Value, fallback, 520, 320);

        public Rect ReadQuickRect(Rect fallback) => ReadRect(QuickRect.Value, fallback, 360, 300);

        /// <summary>
        /// Returns the fallback for an empty string, for anything other than exactly four
        /// comma-separated parts, and for any part that fails to parse. Parsing uses the invariant
        /// culture, so "1.5" reads the same under every system locale. Only width and height are
        /// clamped, for example "10,20,300,100" read by ReadWindow gives (10, 20, 520, 320). x and
        /// y are taken as stored.
        /// </summary>
        private static Rect ReadRect(string raw, Rect fallback, float minW, float minH)
        {
            try
            {
                if (string.IsNullOrEmpty(raw)) return fallback;
                string[] p = raw.Split(',');
                if (p.Length != 4) return fallback;
                return new Rect(
                    float.Parse(p[0], CultureInfo.InvariantCulture),
                    float.Parse(p[1], CultureInfo.InvariantCulture),
                    Mathf.Max(minW, float.Parse(p[2], CultureInfo.InvariantCulture)),
                    Mathf.Max(minH, float.Parse(p[3], CultureInfo.InvariantCulture)));
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// The "0" format rounds every field to a whole number with the invariant culture, so a
        /// width of 640.6 is stored as "641". The output is the four-part form that ReadRect
        /// accepts.
        /// </summary>
        public void WriteWindow(Rect r) =>
            WindowRect.Value = string.Format(CultureInfo.InvariantCulture, "{0:0},{1:0},{2:0},{3:0}",
                r.x, r.y, r.width, r.height);

        public void WriteQuickRect(Rect r) =>
            QuickRect.Value = string.Format(CultureInfo.InvariantCulture, "{0:0},{1:0},{2:0},{3:0}",
                r.x, r.y, r.width, r.height);

        /// <summary>序列化折叠状态：pageId=1;pageId=0…</summary>
        public bool ReadCollapsed(string pageId)
        {
            // Splits into pairs and returns true only when the first pair whose name equals pageId
            // holds exactly "1". An empty string, no matching pair, or any other value gives
            // false.
            if (string.IsNullOrEmpty(Collapsed.Value)) return false;
            foreach (string part in Collapsed.Value.Split(';'))
            {
                string[] kv = part.Split('=');
                if (kv.Length == 2 && kv[0] == pageId) return kv[1] == "1";
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the whole string on each call. Existing pairs are loaded into a dictionary, so
        /// for a repeated name the last one wins, and parts that are not exactly one name and one
        /// value are dropped. Then the one page is set and the result is written back. For example,
        /// "home=1;mods=0" followed by WriteCollapsed("mods", true) ends with both home=1 and
        /// mods=1 stored.
        /// </summary>
        public void WriteCollapsed(string pageId, bool value)
        {
            var dict = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(Collapsed.Value))
            {
                foreach (string part in Collapsed.Value.Split(';'))
                {
                    string[] kv = part.Split('=');
                    if (kv.Length == 2) dict[kv[0]] = kv[1];
                }
            }
            dict[pageId] = value ? "1" : "0";
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in dict)
            {
                if (sb.Length > 0) sb.Append(';');
                sb.Append(kv.Key).Append('=').Append(kv.Value);
            }
            Collapsed.Value = sb.ToString();
        }
    }
}
