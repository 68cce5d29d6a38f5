/*
 * The rules the config menu's jobs rest on, one test per class: the menu's own config parsing,
 * favourite keys, the plug-in catalog, the page stack, text fallback and theme names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RepoManagerMod.MenuKit;
using UnityEngine;
using Xunit;

namespace RepoManagerMod.Tests
{
    public class MenuKitRuleTests
    {
        /// <summary>
        /// Each call gives a new file in the temp folder with a unique name, so no test sees
        /// another test's saved values. The false argument keeps the file from being written when
        /// it is created.
        /// </summary>
        static ConfigFile NewFile() => new ConfigFile(Path.Combine(Path.GetTempPath(), "rmm-" + Guid.NewGuid().ToString("N") + ".cfg"), false);

        [Fact]
        public void ConfigReadsRectsWithFallbackAndMinimumAndKeepsCollapsedPairs()
        {
            var c = new MenuKitConfig();
            c.Bind(NewFile());
            var fallback = new Rect(1, 2, 3, 4);
            var culture = CultureInfo.CurrentCulture;
            // A German culture makes the comma the decimal separator, so the checks below show
            // that rect text is read and written the same way under any current culture. The
            // finally block puts the culture back because it is process-wide.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                c.WindowRect.Value = "10.5,20,300,100";
                // Width 300 and height 100 come back as 520 and 320, the window's minimum size.
                // The position keeps its fraction, 10.5.
                Assert.Equal(new Rect(10.5f, 20, 520, 320), c.ReadWindow(fallback));
                c.QuickRect.Value = "5,6,400,350";
                // The quick panel keeps 400 by 350 as given.
                Assert.Equal(new Rect(5, 6, 400, 350), c.ReadQuickRect(fallback));
                // Empty text, three fields and a non-number each give back the fallback whole,
                // with no minimum applied.
                foreach (var bad in new[] { "", "1,2,3", "a,2,3,4" })
                {
                    c.WindowRect.Value = bad;
                    Assert.Equal(fallback, c.ReadWindow(fallback));
                }
                // Writing rounds each field to a whole number: 10.4 to 10, 20.6 to 21 and 640.6 to
                // 641.
                c.WriteWindow(new Rect(10.4f, 20.6f, 640.6f, 480));
                Assert.Equal("10,21,641,480", c.WindowRect.Value);
            }
            finally { CultureInfo.CurrentCulture = culture; }
            // Collapsed state is stored as name=flag pairs split by semicolons. A name missing
            // from the list reads as expanded, and the pair with no equals sign is ignored.
            c.Collapsed.Value = "home=1;mods=0;bad";
            Assert.True(c.ReadCollapsed("home"));
            Assert.False(c.ReadCollapsed("mods") || c.ReadCollapsed("about"));
            // Rewriting keeps the known pairs in order, sets mods to 1 and drops the malformed
            // pair.
            c.WriteCollapsed("mods", true);
            Assert.Equal("home=1;mods=1", c.Collapsed.Value);
        }

        [Fact]
        public void FavoriteKeysSplitBackAndReloadDropsEmptiesAndRepeats()
        {
            // A key built from three parts splits back into the same three.
            string key = MenuFavorites.MakeKey("g", "s", "k");
            Assert.True(MenuFavorites.Split(key, out var g, out var section, out var k) && g == "g" && section == "s" && k == "k");
            // Text with only two parts fails to split.
            Assert.False(MenuFavorites.Split("g" + MenuFavorites.Sep + "s", out _, out _, out _));
            var store = NewFile().Bind("MenuKit", "收藏项", "", "");
            // The stored list repeats a and has an empty slot between the second a and c.
            store.Value = "a\u241Eb\u241Ea\u241E\u241Ec";
            MenuFavorites.Bind(store);
            // Binding drops the empty slot and the second a, keeping first-seen order.
            Assert.Equal(new[] { "a", "b", "c" }, MenuFavorites.All);
            // Toggling a present key removes it and returns false. Toggling a new one appends it
            // and returns true, and each toggle writes the list straight back to the bound entry.
            Assert.False(MenuFavorites.Toggle("b"));
            Assert.True(MenuFavorites.Toggle("d"));
            Assert.Equal("a\u241Ec\u241Ed", store.Value);
        }

        [Fact]
        public void CatalogSortsLeavesOutItselfAndRescansOnlyWhenStale()
        {
            using var s = new HostSession();
            // Invalidate clears the cached list, so the first read below scans the loaded plugins
            // afresh.
            ModConfigCatalog.Invalidate();
            Assert.Equal(new[] { "中途加入-星链" }, ModConfigCatalog.ModsCached.Select(m => m.DisplayName));
            // The panel's own plug-in is left out of the catalog.
            Assert.Null(ModConfigCatalog.FindMod(Plugin.Guid));
            s.Run("plugin aa.extra");
            var file = Chainloader.PluginInfos["aa.extra"].Instance.Config;
            file.Bind("B", "y", 1, "");
            file.Bind("a", "Z", 1, "");
            file.Bind("a", "x", 1, "");
            // After this wait the cached list is still served, so the new plug-in is not yet seen.
            s.Run("wait 30");
            Assert.Single(ModConfigCatalog.ModsCached);
            // Sixteen more, 46 in all, make the cache stale, and the next read rescans.
            s.Run("wait 16");
            var mods = ModConfigCatalog.ModsCached;
            // Mods come sorted by display name, with the Latin name ahead of the Chinese one.
            Assert.Equal(new[] { "aa.extra", "中途加入-星链" }, mods.Select(m => m.DisplayName));
            // Entries sort by section and then key without regard to case, which gives a.x, a.Z
            // and B.y.
            Assert.Equal(new[] { "a.x", "a.Z", "B.y" }, mods[0].Entries.Select(e => e.Key.ToString()));
            // The total counts entries over every listed mod, and three of them come from
            // aa.extra.
            Assert.Equal(28, ModConfigCatalog.TotalEntries);
        }

        /// <summary>
        /// Records each lifecycle call in a shared log. OnShow throws for the settings page so the
        /// stack's handling of a failing page can be checked.
        /// </summary>
        sealed class LoggedPage : MenuKitPage
        {
            readonly string _id;
            readonly List<string> _log;
            public LoggedPage(string id, List<string> log) { _id = id; _log = log; }
            public override string Id => _id;
            public override string TitleKey => _id;
            public override void Draw(Rect content) { }
            public override void OnEnter() => _log.Add(_id + " enter");
            public override void OnExit() => _log.Add(_id + " exit");
            public override void OnHide() => _log.Add(_id + " hide");
            public override void OnShow()
            {
                _log.Add(_id + " show");
                if (_id == "menu.settings") throw new InvalidOperationException("page fault");
            }
        }

        [Fact]
        public void StackRunsEachLifecycleStepPastAThrowingPageAndJoinsTheBreadcrumb()
        {
            // Breadcrumb titles come from the localised text, so the language is set to Chinese
            // first.
            MenuKitLoc.SetLanguage(MenuKitLoc.Zh);
            var log = new List<string>();
            var stack = new MenuPageStack();
            int changed = 0;
            stack.Changed += () => changed++;
            stack.Push(new LoggedPage("menu.home", log));
            stack.Push(new LoggedPage("menu.settings", log));
            // Titles are joined by a slash with two spaces on each side. The two titles are the
            // home and settings pages.
            Assert.Equal("主页  /  设置", stack.Breadcrumb());
            // Replace exits the top page and enters the new one without touching the page beneath.
            // "raw" has no text entry, so its key is shown as is.
            stack.Replace(new LoggedPage("raw", log));
            Assert.Equal("主页  /  raw", stack.Breadcrumb());
            // A null replacement leaves the stack as it was and raises no Changed event.
            stack.Replace(null);
            Assert.Equal("主页  /  raw", stack.Breadcrumb());
            stack.Pop();
            // The settings page's throwing OnShow does not stop its later hide and exit calls.
            // Each move hides the old top page before the new one shows.
            Assert.Equal(new[]
            {
                "menu.home enter", "menu.home show", "menu.home hide", "menu.settings enter", "menu.settings show",
                "menu.settings hide", "menu.settings exit", "raw enter", "raw show", "raw hide", "raw exit", "menu.home show",
            }, log);
            // Changed fired for the two pushes, the replace and the pop.
            Assert.Equal(4, changed);
            stack.Push(new LoggedPage("x", log));
            // PopToRoot leaves only the home page.
            stack.PopToRoot();
            Assert.Equal("主页", stack.Breadcrumb());
        }

        [Fact]
        public void InitializeReopensTheLastPageStoredByAnEarlierSession()
        {
            using var s = new HostSession();
            var file = NewFile();
            // This entry holds the last open page, and settings is stored here as if an earlier
            // session closed on it.
            file.Bind("MenuKit", "上次页面", "home", "").Value = "settings";
            var rt = new GameObject("menu").AddComponent<MenuKitRuntime>();
            rt.Initialize(file);
            // Initialize reads that entry and opens settings on top of home.
            Assert.Equal("主页  /  设置", rt.Stack.Breadcrumb());
        }

        [Fact]
        public void LocFallsBackToChineseForUnknownLanguagesAndToTheKey()
        {
            try
            {
                // An unknown language code falls back to Chinese.
                MenuKitLoc.SetLanguage("fr");
                Assert.Equal(MenuKitLoc.Zh, MenuKitLoc.Language);
                Assert.Equal("主页", MenuKitLoc.T("menu.home"));
                MenuKitLoc.SetLanguage(MenuKitLoc.En);
                // Arguments fill the placeholders of the English hotkeys line in order.
                Assert.Equal("Hotkeys: F8 main  ·  F7 quick", MenuKitLoc.T("menu.about.hotkeys", "F8", "F7"));
                // A key with no text comes back unchanged.
                Assert.Equal("no.such.key", MenuKitLoc.T("no.such.key"));
            }
            finally { MenuKitLoc.SetLanguage(MenuKitLoc.Zh); }
        }

        [Fact]
        public void ThemeNamesParseIgnoringCaseElseTheFallback()
        {
            // Names match without regard to case. An unknown name or null gives the fallback.
            Assert.Equal(MenuThemeId.Ocean, MenuThemes.Parse("ocean", MenuThemeId.Graphite));
            Assert.Equal(MenuThemeId.Light, MenuThemes.Parse("Nope", MenuThemeId.Light));
            Assert.Equal(MenuThemeId.Light, MenuThemes.Parse(null, MenuThemeId.Light));
        }
    }
}
