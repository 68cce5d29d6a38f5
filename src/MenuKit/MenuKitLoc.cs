/*
 * Holds the menu's display text in a table per language, which is looked up by a short key,
 * together with the current language. Code fetches text through T each time it draws, so a change
 * made by SetLanguage shows on the next draw without any reload. Keys missing from the current
 * table fall back to the Chinese table and then to the key itself.
 */
using System.Collections.Generic;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// MenuKit 自己的文案表（菜单本体、主题名、各页面的固定控件）。语言切换只改查表，不重启。
    /// </summary>
    public static class MenuKitLoc
    {
        /// <summary>
        /// These codes are the outer keys of Tables. The config binds Zh as the default value for
        /// the language setting.
        /// </summary>
        public const string Zh = "zh";
        public const string En = "en";

        public static string Language => _lang;

        /// <summary>
        /// Lists the codes that have a table, currently zh and en. Adding a table here is enough
        /// for a new language to appear and for SetLanguage to accept it.
        /// </summary>
        public static IEnumerable<string> Languages => Tables.Keys;

        /// <summary>
        /// An unknown code falls back to Zh rather than leaving the language unchanged, so a wrong
        /// value stored in the config still gives working text. A null argument makes the
        /// dictionary's ContainsKey throw.
        /// </summary>
        public static void SetLanguage(string lang) => _lang = Tables.ContainsKey(lang) ? lang : Zh;

        /// <summary>
        /// Resolves text in three steps: the current language's table, then the Chinese table, then
        /// the key itself. For example, with "en" active, a key present only in zh returns the
        /// Chinese text, and a key present in neither table returns the key string unchanged.
        /// Callers that pass only a key get this overload even when the text contains placeholders
        /// such as "{0}", and those placeholders are returned unformatted.
        /// </summary>
        public static string T(string key)
        {
            if (Tables.TryGetValue(_lang, out Dictionary<string, string> table) && table.TryGetValue(key, out string v))
                return v;
            // Tables[Zh] is indexed directly, so this step relies on the Chinese table always
            // being present.
            return Tables[Zh].TryGetValue(key, out string zh) ? zh : key;
        }

        /// <summary>带参数的便捷重载（必须继续使用 {0} 顺序占位符）。</summary>
        public static string T(string key, params object[] args) => string.Format(T(key), args);

        /// <summary>
        /// This is process-wide static state that every caller shares. It starts as the same value
        /// as Zh until SetLanguage is called.
        /// </summary>
        private static string _lang = "zh";

        /// <summary>
        /// Both tables use the same key set. A key that exists only in en shows raw in Chinese
        /// mode, because Chinese has no further fallback. Texts with placeholders are passed to
        /// string.Format by the params overload. For example, "menu.home.footer" uses {0} and {1}
        /// for the two hotkeys and {2} for the version, so T("menu.about.hotkeys", "F6", "F7")
        /// gives "Hotkeys: F6 main  ·  F7 quick". If there are fewer arguments than placeholders,
        /// string.Format throws a FormatException.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Tables =
            new Dictionary<string, Dictionary<string, string>>
            {
                ["zh"] = new Dictionary<string, string>
                {
                    ["menu.title"] = "MenuKit 模组配置",
                    ["menu.subtitle"] = "已加载模组配置 · {0}",
                    ["menu.close"] = "关闭",
                    ["menu.back"] = "返回",
                    ["menu.home"] = "主页",
                    ["menu.nav"] = "导航",
                    ["menu.search"] = "搜索模组、配置项…",
                    ["menu.search.empty"] = "没有匹配项",
                    ["menu.shortMenu"] = "菜单",
                    ["menu.shortQuick"] = "快速",
                    ["menu.language"] = "语言",
                    ["menu.theme"] = "主题",
                    ["menu.scale"] = "界面缩放",
                    ["menu.menuKey"] = "主面板键",
                    ["menu.quickKey"] = "快速面板键",
                    ["menu.pressKey"] = "点击按钮后按键盘键或鼠标侧键；Esc 取消",
                    ["menu.captureHint"] = "点击后按键盘键或鼠标侧键；Esc 取消",
                    ["menu.inputBlock"] = "打开菜单时屏蔽游戏输入",
                    ["menu.rememberPage"] = "再次打开时回到上次页面",
                    ["menu.resetWindow"] = "重置窗口位置",
                    ["menu.keyConflict"] = "两个热键不能相同",
                    ["menu.saved"] = "已保存",
                    ["menu.cancel"] = "取消",
                    ["menu.confirm"] = "确认",
                    ["menu.ok"] = "好",
                    ["menu.highlight"] = "已定位",
                    ["menu.error"] = "页面绘制失败",
                    ["menu.version"] = "版本",
                    ["menu.status.mods"] = "模组",
                    ["menu.status.entries"] = "配置项",
                    ["menu.status.fav"] = "收藏",
                    ["menu.status.hint"] = "{0} 主面板 · {1} 快速面板 · Esc 返回",

                    ["menu.home.title"] = "MenuKit 模组配置",
                    ["menu.home.desc"] = "按模组浏览所有已加载 BepInEx 插件的 ConfigFile，直接改值并写回该插件自己的配置。",
                    ["menu.home.actions"] = "快捷操作",
                    ["menu.home.openMods"] = "浏览模组配置",
                    ["menu.home.openQuick"] = "打开快速面板",
                    ["menu.home.openSettings"] = "打开设置",
                    ["menu.home.rescan"] = "重新扫描模组",
                    ["menu.home.footer"] = "版本 {2}   ·   {0} 主面板   ·   {1} 快速面板",

                    ["menu.mods"] = "模组配置",
                    ["menu.mods.desc"] = "读取 BepInEx 已加载插件的 ConfigFile，按模组、分区浏览并修改设置。",
                    ["menu.mods.count"] = "已加载模组",
                    ["menu.mods.items"] = "项",
                    ["menu.mods.noConfig"] = "没有可编辑的配置项",
                    ["menu.mods.noMatch"] = "没有匹配的配置项",
                    ["menu.mods.search"] = "搜索模组名或 GUID…",
                    ["menu.mods.searchEntry"] = "在该模组里搜配置项…",
                    ["menu.mods.refresh"] = "重新扫描",
                    ["menu.mods.scanned"] = "已重新扫描",
                    ["menu.mods.favCount"] = "收藏",
                    ["menu.mods.favAdded"] = "已收藏，{0} 快速面板可直接修改",
                    ["menu.mods.favRemoved"] = "已取消收藏",
                    ["menu.mods.apply"] = "应用",
                    ["menu.mods.reset"] = "恢复默认",
                    ["menu.mods.default"] = "默认",
                    ["menu.mods.saved"] = "已保存配置",
                    ["menu.mods.invalid"] = "值无效，未写入",
                    ["menu.mods.guid"] = "GUID",
                    ["menu.mods.versionLabel"] = "版本",

                    ["menu.quick"] = "快速面板",
                    ["menu.quick.title"] = "快速面板",
                    ["menu.quick.subtitle"] = "{0} 随时呼出 · 收藏与最近修改",
                    ["menu.quick.desc"] = "把常用配置项收藏到这里：{0} 小窗里直接开关，不用逐层进入模组页。",
                    ["menu.quick.search"] = "搜索所有模组的配置项…",
                    ["menu.quick.noMatch"] = "没有匹配的配置项",
                    ["menu.quick.fav"] = "收藏",
                    ["menu.quick.favEmpty"] = "还没有收藏：在模组配置页点右侧 ☆ 加入。",
                    ["menu.quick.recent"] = "最近修改",
                    ["menu.quick.recentEmpty"] = "本次会话还没有修改过配置。",
                    ["menu.quick.close"] = "关闭",
                    ["menu.quick.full"] = "主面板",
                    ["menu.quick.openFull"] = "完整菜单 →",

                    ["menu.settings"] = "设置",
                    ["menu.settings.desc"] = "菜单键、主题、缩放和语言会立即生效并写入 BepInEx 配置。",
                    ["menu.settings.appearance"] = "外观",
                    ["menu.settings.input"] = "输入与光标",
                    ["menu.settings.window"] = "窗口",
                    ["menu.settings.footer"] = "窗口位置、缩放、热键和收藏都保存在 BepInEx/config/priveria.repomanager.cfg 的 [MenuKit] 段。",
                    ["menu.settings.behavior"] = "行为",

                    ["menu.components"] = "控件展示",
                    ["menu.components.desc"] = "按钮、开关、滑条、下拉、输入框、标记、折叠区、列表、提示条和模态框共用同一套主题。",

                    ["menu.about"] = "关于",
                    ["menu.about.desc"] = "MenuKit 是 RepoManagerMod 的内置菜单框架：单 DLL、零 UI 前置、原生 IMGUI。",
                    ["menu.about.feature1"] = "侧边导航 + 顶栏搜索 + 状态栏的主面板布局",
                    ["menu.about.feature2"] = "独立快速面板：收藏项、最近修改、跨模组搜索",
                    ["menu.about.feature3"] = "光标抢占、游戏输入屏蔽、页面异常隔离",
                    ["menu.about.feature4"] = "六套主题、DPI 缩放、中英文案、窗口位置记忆",
                    ["menu.about.feature5"] = "按插件 ConfigFile 读写，不碰 ini 键名和保存格式",
                    ["menu.about.hotkeys"] = "热键：{0} 主面板  ·  {1} 快速面板",

                    ["menu.starlink"] = "中途加入",
                    ["menu.starlink.desc"] = "在 MenuKit 内管理中途加入模组的开关、房间规则和迟到者增强。",
                    ["menu.starlink.notInstalled"] = "未检测到中途加入模组",
                    ["menu.starlink.room"] = "房间",
                    ["menu.starlink.yielded"] = "兼容模式已让位：中途加入模组不接管中途加入",
                    ["menu.starlink.active"] = "中途加入模组已加载，正在接管中途加入",
                    ["menu.starlink.yieldReason"] = "让位原因",
                    ["menu.starlink.refresh"] = "刷新",
                    ["menu.starlink.apply"] = "应用",
                    ["menu.starlink.forceOpen"] = "强制开放房间",
                    ["menu.starlink.enhancements"] = "迟到者增强（RepoManager）",
                    ["menu.starlink.guard"] = "迟到者出生保护",
                    ["menu.starlink.guardSeconds"] = "保护秒数",
                    ["menu.starlink.guardTeleport"] = "传送到最近队友身边",
                    ["menu.starlink.catchUp"] = "迟到追赶补偿",
                    ["menu.starlink.catchUpBase"] = "基础金额",
                    ["menu.starlink.catchUpPerLayer"] = "每层系数",
                    ["menu.starlink.broadcast"] = "加入播报横幅",
                    ["menu.starlink.sound"] = "播报音效",
                    ["menu.starlink.joinedThisSession"] = "本次会话中途加入",
                    ["menu.starlink.footer"] = "中途加入模组是主机端模组：只有主机需要安装；客户端用原版即可加入。",
                    ["theme.graphite"] = "石墨黑",
                    ["theme.light"] = "浅色",
                    ["theme.highContrast"] = "高对比",
                    ["theme.ocean"] = "深海",
                    ["theme.amber"] = "琥珀",
                    ["theme.violet"] = "紫罗兰",
                    ["theme.sakura"] = "樱花粉玻璃",
                    ["theme.gold"] = "鎏金玻璃",
                    ["theme.aurora"] = "幻彩极光",
                    ["theme.crystal"] = "冰晶玻璃",
                    ["menu.glass"] = "玻璃",
                    ["menu.demoButton"] = "演示按钮",
                    ["menu.demoClicked"] = "已点击演示按钮",
                    ["menu.demoDanger"] = "危险操作",
                    ["menu.demoToggle"] = "演示开关",
                    ["menu.demoSlider"] = "演示滑条",
                    ["menu.demoDropdown"] = "演示下拉",
                    ["menu.demoInput"] = "演示输入框",
                    ["menu.demoFoldout"] = "演示折叠区",
                    ["menu.demoFoldBody"] = "折叠区内容：主题感知的 IMGUI，不用 prefab。",
                    ["menu.demoList"] = "演示滚动列表",
                    ["menu.demoSearch"] = "搜索演示项",
                    ["menu.demoBadge"] = "已启用",
                    ["menu.demoBadge2"] = "已让位",
                    ["menu.testToast"] = "显示提示条",
                    ["menu.testModal"] = "打开确认框",
                    ["menu.testToastText"] = "这是一条 MenuKit 提示条。",
                    ["menu.testModalText"] = "确认要执行这个演示操作吗？",

                    ["page.settings.appearance"] = "外观",
                    ["page.settings.input"] = "输入",
                    ["page.settings.demo"] = "控件测试",
                    ["page.components.basic"] = "基础控件",
                    ["page.components.feedback"] = "反馈控件",
                    ["page.components.badges"] = "标记与状态",
                    ["page.about.info"] = "说明",

                    ["menu.rooms"] = "公开房间",
                    ["menu.rooms.desc"] = "浏览当前区域的公开房间：房间数、可加入数、在线人数，点一行复制房名。只看列表，不进房间。",
                    ["menu.rooms.count"] = "房间",
                    ["menu.rooms.joinable"] = "可加入",
                    ["menu.rooms.players"] = "在线玩家",
                    ["menu.rooms.refresh"] = "刷新",
                    ["menu.rooms.scanning"] = "正在连接 Photon 大厅…",
                    ["menu.rooms.empty"] = "还没有数据，点「刷新」扫描公开房间",
                    ["menu.rooms.emptyHint"] = "点右上「刷新」扫描公开房间",
                    ["menu.rooms.noMatch"] = "没有匹配的房间",
                    ["menu.rooms.full"] = "满",
                    ["menu.rooms.search"] = "按房间名 / 房主名过滤",
                    ["menu.rooms.code"] = "房间号",
                    ["menu.rooms.copied"] = "已复制房间名",
                    ["menu.rooms.updated"] = "最后更新",
                    ["menu.rooms.source"] = "来源",
                    ["menu.rooms.sourceMod"] = "模组扫描",
                    ["menu.rooms.sourceGame"] = "游戏列表",
                    ["menu.rooms.sourceEmpty"] = "模组扫描（大厅为空）",
                    ["menu.rooms.sourceNone"] = "模组扫描（暂无房间）",
                    ["menu.rooms.mainMenuOnly"] = "只能在大厅（主菜单）扫描，房间里会把人踢下线",
                    ["menu.rooms.noPhoton"] = "Photon 还没初始化，回主菜单再试",
                    ["menu.rooms.busy"] = "Photon 正被其他功能占用，等几秒再刷新",
                    ["menu.rooms.connectFail"] = "连接失败：",
                    ["menu.rooms.joinLobbyFail"] = "进大厅失败：",
                    ["menu.rooms.lobbyEmpty"] = "大厅里没有房间",
                    ["menu.rooms.timeout"] = "连接超时，检查网络后再试",
                },
                ["en"] = new Dictionary<string, string>
                {
                    ["menu.title"] = "MenuKit",
                    ["menu.subtitle"] = "Loaded mod configs · {0}",
                    ["menu.close"] = "Close",
                    ["menu.back"] = "Back",
                    ["menu.home"] = "Home",
                    ["menu.nav"] = "Navigation",
                    ["menu.search"] = "Search mods and settings…",
                    ["menu.search.empty"] = "No matches",
                    ["menu.shortMenu"] = "menu",
                    ["menu.shortQuick"] = "quick",
                    ["menu.language"] = "Language",
                    ["menu.theme"] = "Theme",
                    ["menu.scale"] = "UI scale",
                    ["menu.menuKey"] = "Main key",
                    ["menu.quickKey"] = "Quick key",
                    ["menu.pressKey"] = "Click, then press a keyboard key or mouse side button. Esc cancels.",
                    ["menu.captureHint"] = "Click, then press a keyboard key or mouse side button. Esc cancels.",
                    ["menu.inputBlock"] = "Block game input while open",
                    ["menu.rememberPage"] = "Reopen on the last page",
                    ["menu.resetWindow"] = "Reset window position",
                    ["menu.keyConflict"] = "The two hotkeys must differ",
                    ["menu.saved"] = "Saved",
                    ["menu.cancel"] = "Cancel",
                    ["menu.confirm"] = "Confirm",
                    ["menu.ok"] = "OK",
                    ["menu.highlight"] = "Located",
                    ["menu.error"] = "Page draw failed",
                    ["menu.version"] = "Version",
                    ["menu.status.mods"] = "Mods",
                    ["menu.status.entries"] = "Entries",
                    ["menu.status.fav"] = "Favorites",
                    ["menu.status.hint"] = "{0} main · {1} quick · Esc back",

                    ["menu.home.title"] = "MenuKit mod configs",
                    ["menu.home.desc"] = "Browse every loaded BepInEx plugin ConfigFile by mod and edit values in place.",
                    ["menu.home.actions"] = "Quick actions",
                    ["menu.home.openMods"] = "Browse mod configs",
                    ["menu.home.openQuick"] = "Open quick panel",
                    ["menu.home.openSettings"] = "Open settings",
                    ["menu.home.rescan"] = "Rescan mods",
                    ["menu.home.footer"] = "Version {2}   ·   {0} main panel   ·   {1} quick panel",

                    ["menu.mods"] = "Mod configs",
                    ["menu.mods.desc"] = "Reads every loaded BepInEx plugin ConfigFile and lets you edit values by mod and section.",
                    ["menu.mods.count"] = "Loaded mods",
                    ["menu.mods.items"] = "entries",
                    ["menu.mods.noConfig"] = "No editable entries",
                    ["menu.mods.noMatch"] = "No matching entries",
                    ["menu.mods.search"] = "Search mod name or GUID…",
                    ["menu.mods.searchEntry"] = "Search settings in this mod…",
                    ["menu.mods.refresh"] = "Rescan",
                    ["menu.mods.scanned"] = "Rescanned",
                    ["menu.mods.favCount"] = "Favorites",
                    ["menu.mods.favAdded"] = "Added to favorites — available in the {0} quick panel",
                    ["menu.mods.favRemoved"] = "Removed from favorites",
                    ["menu.mods.apply"] = "Apply",
                    ["menu.mods.reset"] = "Reset",
                    ["menu.mods.default"] = "Default",
                    ["menu.mods.saved"] = "Config saved",
                    ["menu.mods.invalid"] = "Invalid value, not saved",
                    ["menu.mods.guid"] = "GUID",
                    ["menu.mods.versionLabel"] = "Version",

                    ["menu.quick"] = "Quick panel",
                    ["menu.quick.title"] = "Quick panel",
                    ["menu.quick.subtitle"] = "{0} anywhere · favorites and recent edits",
                    ["menu.quick.desc"] = "Pin the settings you touch often; toggle them from the {0} window without walking the mod tree.",
                    ["menu.quick.search"] = "Search every mod setting…",
                    ["menu.quick.noMatch"] = "No matching settings",
                    ["menu.quick.fav"] = "Favorites",
                    ["menu.quick.favEmpty"] = "Nothing pinned yet — press ☆ on a setting in a mod page.",
                    ["menu.quick.recent"] = "Recently changed",
                    ["menu.quick.recentEmpty"] = "No settings changed in this session.",
                    ["menu.quick.close"] = "close",
                    ["menu.quick.full"] = "main",
                    ["menu.quick.openFull"] = "Full menu →",

                    ["menu.settings"] = "Settings",
                    ["menu.settings.desc"] = "Menu keys, theme, scale and language apply immediately and are saved through BepInEx config.",
                    ["menu.settings.appearance"] = "Appearance",
                    ["menu.settings.input"] = "Input & cursor",
                    ["menu.settings.window"] = "Window",
                    ["menu.settings.footer"] = "Window rects, scale, hotkeys and favorites live in the [MenuKit] section of BepInEx/config/priveria.repomanager.cfg.",
                    ["menu.settings.behavior"] = "Behavior",

                    ["menu.components"] = "Components",
                    ["menu.components.desc"] = "Buttons, toggles, sliders, dropdowns, text fields, badges, foldouts, lists, toasts and modals share one theme.",

                    ["menu.about"] = "About",
                    ["menu.about.desc"] = "MenuKit is the built-in menu framework of RepoManagerMod: one DLL, no UI dependency, native IMGUI.",
                    ["menu.about.feature1"] = "Sidebar + top bar search + status bar layout",
                    ["menu.about.feature2"] = "Standalone quick panel: favorites, recent edits, cross-mod search",
                    ["menu.about.feature3"] = "Cursor takeover, input blocking, per-page exception isolation",
                    ["menu.about.feature4"] = "Six themes, DPI scaling, Chinese/English, remembered window rect",
                    ["menu.about.feature5"] = "Reads and writes each plugin ConfigFile; ini keys are untouched",
                    ["menu.about.hotkeys"] = "Hotkeys: {0} main  ·  {1} quick",

                    ["menu.starlink"] = "StarLink Late Join",
                    ["menu.starlink.desc"] = "Manage StarLink room rules and late-joiner enhancements inside MenuKit.",
                    ["menu.starlink.notInstalled"] = "StarLink not detected",
                    ["menu.starlink.room"] = "Room",
                    ["menu.starlink.yielded"] = "Compatibility yield: StarLink is not handling late join",
                    ["menu.starlink.active"] = "StarLink is loaded and handling late join",
                    ["menu.starlink.yieldReason"] = "Yield reason",
                    ["menu.starlink.refresh"] = "Refresh",
                    ["menu.starlink.apply"] = "Apply",
                    ["menu.starlink.forceOpen"] = "Force open room",
                    ["menu.starlink.enhancements"] = "Late-joiner enhancements (RepoManager)",
                    ["menu.starlink.guard"] = "Spawn protection",
                    ["menu.starlink.guardSeconds"] = "Protection seconds",
                    ["menu.starlink.guardTeleport"] = "Teleport near a teammate",
                    ["menu.starlink.catchUp"] = "Catch-up compensation",
                    ["menu.starlink.catchUpBase"] = "Base amount",
                    ["menu.starlink.catchUpPerLayer"] = "Per-layer amount",
                    ["menu.starlink.broadcast"] = "Join broadcast banner",
                    ["menu.starlink.sound"] = "Broadcast sound",
                    ["menu.starlink.joinedThisSession"] = "Late joins this session",
                    ["menu.starlink.footer"] = "StarLink is host-side: only the host needs it; vanilla clients can join.",
                    ["theme.graphite"] = "Graphite",
                    ["theme.light"] = "Light",
                    ["theme.highContrast"] = "High contrast",
                    ["theme.ocean"] = "Ocean",
                    ["theme.amber"] = "Amber",
                    ["theme.violet"] = "Violet",
                    ["theme.sakura"] = "Sakura glass",
                    ["theme.gold"] = "Gold glass",
                    ["theme.aurora"] = "Aurora glass",
                    ["theme.crystal"] = "Crystal glass",
                    ["menu.glass"] = "Glass",
                    ["menu.demoButton"] = "Demo button",
                    ["menu.demoClicked"] = "Button clicked",
                    ["menu.demoDanger"] = "Danger action",
                    ["menu.demoToggle"] = "Demo toggle",
                    ["menu.demoSlider"] = "Demo slider",
                    ["menu.demoDropdown"] = "Demo dropdown",
                    ["menu.demoInput"] = "Demo input",
                    ["menu.demoFoldout"] = "Demo foldout",
                    ["menu.demoFoldBody"] = "Foldout content: theme-aware IMGUI, no prefab.",
                    ["menu.demoList"] = "Demo scroll list",
                    ["menu.demoSearch"] = "Filter demo list",
                    ["menu.demoBadge"] = "Enabled",
                    ["menu.demoBadge2"] = "Yielded",
                    ["menu.testToast"] = "Show toast",
                    ["menu.testModal"] = "Open confirm dialog",
                    ["menu.testToastText"] = "This is a MenuKit toast.",
                    ["menu.testModalText"] = "Run this demo action?",

                    ["page.settings.appearance"] = "Appearance",
                    ["page.settings.input"] = "Input",
                    ["page.settings.demo"] = "Control test",
                    ["page.components.basic"] = "Basic controls",
                    ["page.components.feedback"] = "Feedback",
                    ["page.components.badges"] = "Badges & status",
                    ["page.about.info"] = "Information",

                    ["menu.rooms"] = "Public rooms",
                    ["menu.rooms.desc"] = "Browse public rooms in your region: total, joinable, players online. Click a row to copy the room name. Listing only, never joins.",
                    ["menu.rooms.count"] = "Rooms",
                    ["menu.rooms.joinable"] = "Joinable",
                    ["menu.rooms.players"] = "Players",
                    ["menu.rooms.refresh"] = "Refresh",
                    ["menu.rooms.scanning"] = "Connecting to Photon lobby...",
                    ["menu.rooms.empty"] = "No data yet. Hit Refresh to scan public rooms.",
                    ["menu.rooms.emptyHint"] = "Hit Refresh to scan public rooms",
                    ["menu.rooms.noMatch"] = "No matching rooms",
                    ["menu.rooms.full"] = "Full",
                    ["menu.rooms.search"] = "Filter by room or host name",
                    ["menu.rooms.code"] = "Room",
                    ["menu.rooms.copied"] = "Room name copied",
                    ["menu.rooms.updated"] = "Updated",
                    ["menu.rooms.source"] = "Source",
                    ["menu.rooms.sourceMod"] = "Mod scan",
                    ["menu.rooms.sourceGame"] = "Game list",
                    ["menu.rooms.sourceEmpty"] = "Mod scan (empty lobby)",
                    ["menu.rooms.sourceNone"] = "Mod scan (no rooms)",
                    ["menu.rooms.mainMenuOnly"] = "Scan only works in the main menu; inside a room it would kick you",
                    ["menu.rooms.noPhoton"] = "Photon is not initialized yet, back to main menu and retry",
                    ["menu.rooms.busy"] = "Photon is busy with another feature, retry in a few seconds",
                    ["menu.rooms.connectFail"] = "Connect failed: ",
                    ["menu.rooms.joinLobbyFail"] = "Join lobby failed: ",
                    ["menu.rooms.lobbyEmpty"] = "The lobby has no rooms",
                    ["menu.rooms.timeout"] = "Connect timeout, check network and retry",
                },
            };
    }
}
