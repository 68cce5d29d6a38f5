/*
 * The config menu's jobs through the host, one test each: home, the mods page, a plug-in's settings
 * page, the quick panel, global search, the settings page, the windows, the components page, the
 * about page and scene changes.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using RepoManagerMod.MenuKit;
using UnityEngine;
using Xunit;

namespace RepoManagerMod.Tests
{
    /// <summary>
    /// Drives the host's config menu through HostSession commands (keys, clicks, typing, drags,
    /// scrolls, scene loads, frames) and checks three things: the text drawn in GUIRecorder's last
    /// frame, the config files on disk, and MenuKitRuntime state. Each test builds its own host
    /// through Open. Several tests also change static state directly (MenuFavorites,
    /// MenuKitRuntime.Instance, the plug-in's Config), so they depend on test parallelization being
    /// disabled. Labels are found by their drawn text, and their rects drive drags and click
    /// points. Restart reopens the same folder so that saved positions and collapse state can be
    /// checked.
    /// </summary>
    public class MenuKitJobTests
    {
        /// <summary>
        /// Mine receives this menu's own settings and favourites; Lj is the late-join plug-in's
        /// file, whose values are edited; LjGuid prefixes every favourite and recent key built by
        /// Key.
        /// </summary>
        const string Mine = "priveria.repomanager.cfg", Lj = "belraVel.StarLinkLateJoin.cfg", LjGuid = "belraVel.StarLinkLateJoin";

        /// <summary>A fresh host; the catalog cache is static, so it is dropped first.</summary>
        static HostSession Open(params string[] lines)
        {
            // Without this, a catalog scanned by an earlier test could still be in use, for
            // example one that already counts zz.extra's bound entries.
            ModConfigCatalog.Invalidate();
            var s = new HostSession();
            // Run asserts on each line, so a setup command that answers with an error fails the
            // test here, before any check runs.
            s.Run(lines);
            return s;
        }

        /// <summary>
        /// Matches on a substring and takes the first hit, so a short text such as "☆" returns the
        /// first star drawn; First throws when nothing matches.
        /// </summary>
        static Rect At(string text) => GUIRecorder.LastFrame.First(t => t.Text.Contains(text)).Rect;
        /// <summary>Rects compared to the pixel (the window's scaled units leave fractions).</summary>
        static void Same(Rect expected, Rect actual) => Assert.Equal(expected.ToString(), actual.ToString());
        /// <summary>
        /// Uses invariant formatting so fractions always print with a dot, e.g. Pt(12.5f, 3) gives
        /// "12.5 3", whatever the machine's culture.
        /// </summary>
        static string Pt(float x, float y) => FormattableString.Invariant($"{x} {y}");
        /// <summary>
        /// Relies on each home card drawing its number just before its caption; for example, "25"
        /// is drawn before "配置项".
        /// </summary>
        static string Card(HostSession s, string caption) { var t = s.Texts.ToList(); return t[t.IndexOf(caption) - 1]; }
        static MenuKitRuntime Rt => MenuKitRuntime.Instance;
        static string Key(string section, string key) => MenuFavorites.MakeKey(LjGuid, section, key);

        [Fact]
        public void HomeCountsOpensThePagesRescansAndOpensRecentChanges()
        {
            using var s = Open();
            // Home should then show one favourite and seven recent changes, which are the first
            // and last values checked below.
            MenuFavorites.Toggle(Key("Advanced", "ForceReloadOnLateJoin"));
            foreach (var k in new[] { "AllowInArena", "AllowInLevel", "AllowInShop", "AllowInTruck", "ForceOpenRoom", "KillIfPreviouslyDead", "SpawnAtLastPosition" })
                Rt.NoteChange(Key("Late Join", k));
            s.Run("key F6");
            Assert.Equal(new[] { "1", "25", "1", "7" }, new[] { "模组", "配置项", "收藏", "最近修改" }.Select(c => Card(s, c)));
            // Seven changes were noted, yet exactly six bullet lines are expected on home.
            Assert.Equal(6, s.Texts.Count(t => t.StartsWith("•  ")));
            s.Run("click 浏览模组配置");
            Assert.True(s.Shows("主页  /  模组配置"));
            s.Run("click 主页", "click 打开快速面板");
            Assert.True(s.Shows("主页  /  快速面板"));
            s.Run("click 主页", "click 打开设置");
            Assert.True(s.Shows("主页  /  设置"));
            s.Run("click 主页", "click 重新扫描模组");
            Assert.True(s.Shows("已重新扫描"));
            s.Run("click •  AllowInShop");
            Assert.True(s.Shows("主页  /  中途加入-星链"));
            Assert.Equal(2, s.Texts.Count(t => t == "AllowInShop"));
        }

        [Fact]
        public void ModsPageListsFiltersRescansAndOpensAPlugin()
        {
            // Adds a second plug-in that has no bound settings yet.
            using var s = Open("plugin zz.extra");
            MenuFavorites.Toggle(Key("Advanced", "ForceReloadOnLateJoin"));
            s.Run("key F6", "click 模组配置");
            Assert.True(s.Shows("中途加入-星链") && s.Shows("belraVel.StarLinkLateJoin  ·  v1.4.2  ·  25 项") && s.Shows("★ 1"));
            // Neither this menu's own plug-in nor an extra plug-in without entries is listed.
            Assert.False(s.Shows("priveria.repomanager") || s.Shows("zz.extra"));
            // The new entry appears only after the rescan that follows, with a count of 1 项.
            Chainloader.PluginInfos["zz.extra"].Instance.Config.Bind("General", "Speed", 2, "");
            s.Run("click 重新扫描");
            Assert.True(s.Shows("zz.extra  ·  v1.0.0  ·  1 项") && s.Shows("已重新扫描"));
            // The lowercase "belravel" still matches belraVel, so the filter ignores case.
            s.Run("click 搜索模组名", "type belravel");
            Assert.False(s.Shows("zz.extra"));
            s.Run("type x");
            Assert.True(s.Shows("没有可编辑的配置项"));
            // Backspace removes the "x", which brings the match back before the plug-in is opened.
            s.Run("key Backspace", "click 中途加入-星链");
            Assert.True(s.Shows("主页  /  模组配置  /  中途加入-星链"));
        }

        [Fact]
        public void SettingsPageSwitchesPicksTypesRefusesStarsAndGoesBack()
        {
            using var s = Open("key F6", "click 模组配置", "click 中途加入-星链");
            Assert.True(s.Shows("<b>高级</b>") && s.Texts.Contains("启用"));
            s.Run("click 在该模组里搜配置项", "type ForceReload");
            var star = At("☆");
            // A point 39 units left of the star's centre lands on the entry's value control; the
            // checks show that this click wrote true to the file and put the key at the head of
            // Recent.
            s.Run("clickat " + Pt(star.center.x - 39, star.center.y));
            Assert.Contains("ForceReloadOnLateJoin = true", s.ConfigFile(Lj));
            Assert.True(s.Shows("已保存配置：ForceReloadOnLateJoin"));
            Assert.Equal(Key("Advanced", "ForceReloadOnLateJoin"), Rt.Recent[0]);
            s.Run("click ☆");
            Assert.Contains("Advanced\u241FForceReloadOnLateJoin", s.ConfigFile(Mine));
            // Each ← returns to the mods list, so the plug-in page is reopened and searched again
            // before the next entry.
            s.Run("click ←", "click 中途加入-星链", "click 在该模组里搜配置项", "type ModLogLevel", "click Info   ▼", "click Debug");
            Assert.Contains("ModLogLevel = Debug", s.ConfigFile(Lj));
            // Clicking "14" focuses the field that holds the stored 14, two Backspaces empty it,
            // and "2x" is not a number.
            s.Run("click ←", "click 中途加入-星链", "click 在该模组里搜配置项", "type FontSize", "click 14", "key Backspace", "key Backspace", "type 2x");
            string before = s.ConfigFile(Lj);
            s.Run("click 应用");
            Assert.True(s.Shows("值无效，未写入"));
            // The whole file is compared, so a partial write would also fail this check.
            Assert.Equal(before, s.ConfigFile(Lj));
            // The field again starts from 14, and typing 0 makes it "140", which is then saved.
            s.Run("click 14", "type 0", "click 应用");
            Assert.Contains("PlayerListFontSize = 140", s.ConfigFile(Lj));
            s.Run("click ←");
            Assert.True(s.Shows("主页  /  模组配置") && !s.Shows("星链  /"));
        }

        [Fact]
        public void QuickPanelSwitchesFavouritesShowsRecentsAndSearchesEveryPlugin()
        {
            using var s = Open("plugin zz.extra");
            Chainloader.PluginInfos["zz.extra"].Instance.Config.Bind("General", "Enabled", true, "");
            MenuFavorites.Toggle(Key("Advanced", "ForceReloadOnLateJoin"));
            MenuFavorites.Toggle(Key("Player List", "PlayerListFontSize"));
            s.Run("key F7");
            Assert.True(s.Shows("PlayerListFontSize") && s.Texts.Contains("14"));
            var label = At("ForceReloadOnLateJoin");
            // The point 96 units past the label's right edge and 11 below its top hits that row's
            // control in the quick panel.
            s.Run("clickat " + Pt(label.xMax + 96, label.y + 11));
            Assert.Contains("ForceReloadOnLateJoin = true", s.ConfigFile(Lj));
            Assert.True(s.Shows("ForceReloadOnLateJoin    <color"));
            s.Run("click 搜索所有模组", "type 启用");
            Assert.True(s.Shows("中途加入-星链  ·  通用") && s.Shows("zz.extra  ·  通用"));
            // Two Backspaces clear the two characters typed before, and the search then matches on
            // the plug-in's display name.
            s.Run("key Backspace", "key Backspace", "type 星链", "click AllowInShop");
            Assert.True(s.Shows("主页  /  中途加入-星链"));
            Assert.Equal(2, s.Texts.Count(t => t == "AllowInShop"));
        }

        [Fact]
        public void GlobalSearchShowsEightHitsOpensThemAndSaysWhenNothingMatches()
        {
            using var s = Open("key F6", "click 设置", "click 搜索模组", "type a");
            // Each hit carries this grey colour tag, so the count gives the number of hits shown
            // for "a".
            Assert.Equal(8, s.Texts.Count(t => t.Contains("<color=#88888880>")));
            s.Run("click AllowInShop");
            Assert.True(s.Shows("主页  /  中途加入-星链"));
            Assert.Contains("主题 = Graphite", s.ConfigFile(Mine));
            // The hit's text continues with a colour tag after 关于, so the click target includes
            // the start of that tag.
            s.Run("click 搜索模组", "type 关于", "click 关于   <color");
            Assert.True(s.Shows("星链  /  关于"));
            s.Run("click 搜索模组", "type zzz");
            Assert.True(s.Shows("没有匹配项"));
        }

        [Fact]
        public void SettingsPageChangesThemeScaleLanguageHotkeysTogglesAndWindows()
        {
            using var s = Open("key F6", "click 设置", "click 深海");
            Assert.Contains("主题 = Ocean", s.ConfigFile(Mine));
            s.Run("click ◎");
            Assert.Contains("主题 = Amber", s.ConfigFile(Mine));
            // Escape cancels the capture and leaves the main key at F6.
            s.Run("click 主面板键", "key Escape");
            Assert.True(s.Shows("主页  /  设置") && s.Shows("主面板键：F6") && s.Shows("取消"));
            // F7 is already the quick-panel key, so it is refused.
            s.Run("click 主面板键", "key F7");
            Assert.True(s.Shows("两个热键不能相同") && s.Shows("主面板键：F6"));
            // The first F9 becomes the main key and the second closes the window; after that, F6
            // no longer opens anything, which is why the frame is empty.
            s.Run("click 主面板键", "key F9", "key F9", "key F6");
            Assert.Contains("菜单键 = F9", s.ConfigFile(Mine));
            Assert.Empty(s.Texts);
            s.Run("key F9");
            Assert.True(s.Shows("F9 主面板 · F7 快速面板") && s.Shows("F9 菜单"));
            var title = At("MenuKit");
            s.Run("key F7");
            var bar = At("快速面板");
            // The quick panel is dragged 100 left and 100 down and the main window 100 right and
            // 50 down; then the scale is changed, two toggles are switched off, and the positions
            // are reset.
            s.Run("drag " + Pt(bar.x + 100, bar.y + 5) + " " + Pt(bar.x, bar.y + 105), "key F9",
                "drag " + Pt(title.x + 5, title.y + 5) + " " + Pt(title.x + 105, title.y + 55), "scroll 界面缩放 5",
                "click 打开菜单时屏蔽游戏输入", "click 再次打开时回到上次页面", "click 重置窗口位置");
            // The reset puts the window back on its pre-drag rect and stores empty positions.
            Same(title, At("MenuKit"));
            Assert.Contains("窗口位置 = \n", s.ConfigFile(Mine));
            Assert.Contains("快速面板位置 = \n", s.ConfigFile(Mine));
            Assert.Contains("屏蔽游戏输入 = false", s.ConfigFile(Mine));
            Assert.Contains("打开时回到上次页面 = false", s.ConfigFile(Mine));
            s.Run("key F7");
            Same(bar, At("快速面板"));
            s.Run("key F7", "key F9");
            Assert.True(s.Shows("快捷操作"));
            // With input blocking off, the menu stays open across the level load and player input
            // remains on.
            s.Run("key F9", "load level", "key F9");
            Assert.Contains("player input: on", s.Run("state"));
            s.Run("click 设置");
            var scale = At("界面缩放");
            // Dragging the slider from 200 to 400 units along its rect changes the scale, which is
            // shown by the title's height.
            s.Run("drag " + Pt(scale.x + 200, scale.center.y) + " " + Pt(scale.x + 400, scale.center.y));
            Assert.DoesNotContain("界面缩放 = 1\n", s.ConfigFile(Mine));
            Assert.NotEqual(title.height, At("MenuKit").height);
            // The extra frame lets the labels redraw in the chosen language.
            s.Run("click 中文   ▼", "click English", "frames 1");
            Assert.Contains("语言 = en", s.ConfigFile(Mine));
            Assert.True(s.Shows("Home  /  Settings") && s.Shows("Main key：F9"));
        }

        [Fact]
        public void WindowsMoveResizeAndComeBackAfterARestart()
        {
            using var s = Open("key F6");
            var title = At("MenuKit");
            // Moves the window by (100, 50); the grip is then dragged a further (100, 50).
            s.Run("drag " + Pt(title.x + 5, title.y + 5) + " " + Pt(title.x + 105, title.y + 55));
            var grip = At("◢");
            s.Run("drag " + Pt(grip.center.x, grip.center.y) + " " + Pt(grip.center.x + 100, grip.center.y + 50));
            // The title label moves with the window but keeps its size, while the grip moves by
            // the resize amount.
            Same(new Rect(title.x + 100, title.y + 50, title.width, title.height), At("MenuKit"));
            Same(new Rect(grip.x + 100, grip.y + 50, grip.width, grip.height), grip = At("◢"));
            // Closing and reopening returns to the last page, Settings.
            s.Run("click 设置", "key F6", "key F6");
            Assert.True(s.Shows("主页  /  设置"));
            s.Run("key F7");
            var bar = At("快速面板");
            s.Run("drag " + Pt(bar.x + 100, bar.y + 5) + " " + Pt(bar.x, bar.y + 105));
            var qgrip = At("◢");
            s.Run("drag " + Pt(qgrip.center.x, qgrip.center.y) + " " + Pt(qgrip.center.x + 50, qgrip.center.y + 60));
            // The bar ends up 100 left and 100 down of where it was, 50 wider, and the same
            // height.
            Same(new Rect(bar.x - 100, bar.y + 100, bar.width + 50, bar.height), bar = At("快速面板"));
            // A new host on the same folder must restore both windows from the saved config.
            s.Restart();
            s.Run("key F7");
            Same(bar, At("快速面板"));
            s.Run("key F6");
            Same(grip, At("◢"));
        }

        [Fact]
        public void ComponentsShowToastsConfirmAndKeepTheirValues()
        {
            using var s = Open("key F6", "click 控件展示", "click 演示按钮", "click 显示提示条", "click 危险操作");
            Assert.True(s.Shows("已点击演示按钮") && s.Shows("这是一条 MenuKit 提示条。") && s.Shows("确认要执行这个演示操作吗？"));
            s.Run("click 确认");
            Assert.False(s.Shows("确认要执行"));
            Assert.True(s.Shows("已保存"));
            var slider = At("演示滑条");
            // Flips the switch, drags the slider, picks option C, types into the box, collapses
            // the section and filters the demo items.
            s.Run("click 演示开关", "drag " + Pt(slider.x + 462, slider.center.y) + " " + Pt(slider.x + 520, slider.center.y),
                "click A   ▼", "click C", "click 演示输入框", "type hello", "click ▼ 演示折叠区", "click 搜索演示项", "type 1");
            // The collapsed section is saved as "components=1" in this menu's file.
            Assert.Contains("折叠状态 = components=1", s.ConfigFile(Mine));
            Assert.True(s.Texts.Contains("演示滚动列表 10") && !s.Texts.Contains("演示滚动列表 2"));
            // One scroll step shifts the visible rows by one, from 1–10 to 2–11.
            s.Run("scroll 演示滚动列表 1 1");
            Assert.True(s.Texts.Contains("演示滚动列表 11") && !s.Texts.Contains("演示滚动列表 1") && s.Shows("基础控件"));
            s.Run("click 主页", "click 控件展示");
            Assert.True(s.Texts.Contains("0.60") && s.Shows("C   ▼") && s.Texts.Contains("hello") && s.Texts.Contains("演示滚动列表 11"));
            // Reads the private switch field of the page on top of the stack; the switch clicked
            // above is now off.
            Assert.False((bool)typeof(ComponentsPage).GetField("_on", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Rt.Stack.Top));
            s.Restart();
            s.Run("key F6", "click 控件展示");
            Assert.True(s.Shows("▶ 演示折叠区"));
        }

        [Fact]
        public void AboutShowsFeaturesTheCurrentHotkeysAndGoesHome()
        {
            using var s = Open("key F6", "click 关于");
            Assert.Equal(5, s.Texts.Count(t => t.StartsWith("•  ")));
            Assert.True(s.Shows("热键：F6 主面板  ·  F7 快速面板"));
            // Changes the hotkey without using the menu; one frame is enough for About to show the
            // new key.
            Rt.Config.QuickKey.Value = KeyCode.F9;
            s.Run("frames 1");
            Assert.True(s.Shows("热键：F6 主面板  ·  F9 快速面板"));
            s.Run("click 主页 @2");
            Assert.True(s.Shows("快捷操作") && !s.Shows("主页  /"));
        }

        [Fact]
        public void ASceneLoadClosesTheWindowAndReturnsToTheRoot()
        {
            // The scene loads while the global search still holds "zz".
            using var s = Open("key F6", "click 设置", "click 搜索模组", "type zz", "load level");
            Assert.Empty(s.Texts);
            s.Run("key F6");
            Assert.True(s.Shows("快捷操作"));
            // Reopening starts at the root page, and the old search text is gone.
            Assert.False(s.Shows("主页  /") || s.Texts.Contains("zz"));
        }
    }
}
