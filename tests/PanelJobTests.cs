/*
 * The host panel's jobs through the start, as a person does them: the hotkey and permission, each
 * tab's actions on the stand-in game, the late-join tab and MenuKit page, the join enhancements in
 * play with the HUD banner, and the settings saved to RepoManagerMod.cfg.
 */
using System;
using System.Linq;
using BepInEx.Bootstrap;
using RepoManagerMod.Core;
using UnityEngine;
using Xunit;

namespace RepoManagerMod.Tests
{
    public class PanelJobTests
    {
        /// <summary>A level with these players, hosted in a Photon room as the panel is used.</summary>
        static HostSession Level(params string[] players)
        {
            var s = new HostSession();
            s.Run("host", "load level");
            s.Run(players.Select(p => "player " + p).ToArray());
            return s;
        }

        /// <summary>The rect of the drawn text TEXT, an exact match before one containing it (as the host's click).</summary>
        static Rect At(string text) =>
            GUIRecorder.LastFrame.OrderBy(t => t.Text == text ? 0 : 1).First(t => t.Text.Contains(text)).Rect;
        /// <summary>
        /// The invariant culture keeps a dot in fractions, so the two numbers stay one space apart
        /// in the command text.
        /// </summary>
        static string Point(float x, float y) => FormattableString.Invariant($"{x} {y}");

        /// <summary>Clicks the switch of the panel toggle labelled LABEL (it sits 4 px past the label's end).</summary>
        static void Flip(HostSession s, string label)
        {
            // Panel toggle labels are drawn inside bold tags, so the lookup uses the same markup.
            var r = At("<b>" + label + "</b>");
            // Clicking 32 px past the label's right edge lands on the switch rather than on the
            // label.
            s.Run("clickat " + Point(r.xMax + 32, r.center.y));
        }

        /// <summary>
        /// Counts the spawned copies of NAME by Unity's "(Clone)" naming.
        /// </summary>
        static int Copies(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name + "(Clone)");

        [Fact]
        public void HotkeyOpensAndClosesThePanelAndAClientNeedsTheSettingsForAccess()
        {
            using var s = Level("Alice 100 100");
            s.Run("key F8");
            // F8 opens the panel on the host, showing the title, hotkey F8, the host seat and
            // ready.
            Assert.True(s.Shows("REPO 管理器") && s.Shows("热键 F8") && s.Shows("★ 主机位") && s.Shows("● 已就绪"));
            Assert.All(new[] { "玩家管理", "生成物品", "生成敌人", "世界回合", "作弊开关", "中途加入", "设置" }, t => Assert.Contains(t, s.Texts));
            // The × button closes the panel, and pressing F8 twice opens and closes it again.
            s.Run("click ×");
            Assert.Empty(s.Texts);
            s.Run("key F8", "key F8");
            Assert.Empty(s.Texts);

            // As a client, the world tab's money action is refused: it shows not host and no
            // permission, and money stays 0.
            s.Run("client", "key F8", "click 世界回合", "click 0", "type 500", "click 设定金钱");
            Assert.True(s.Shows("非主机") && s.Shows("○ 无权限"));
            Assert.Contains("money: 0 ", s.Run("state"));
            s.Run("click 设置");
            // Turning off host-only and opening the host to other players gives the client access,
            // and the 500 still in the field is then applied.
            Flip(s, "仅主机可用");
            Flip(s, "主机开放给其他玩家");
            Assert.True(s.Shows("● 已就绪"));
            s.Run("click 世界回合", "click 设定金钱");
            Assert.Contains("money: 500 ", s.Run("state"));
        }

        [Fact]
        public void PlayersAreListedFilteredAndHealedRevivedMovedAndKilled()
        {
            using var s = Level("Alice 100 100", "Bob 40 100", "Carl 0 100 dead");
            s.Run("key F8");
            // The host is starred and the dead player is marked. "@N" picks the Nth drawn text
            // with that label, which here is the Nth player row.
            Assert.True(s.Shows("<b>Alice</b> ★") && s.Shows("40/100") && s.Shows("<b>Carl</b> <color=#5E7382>（死亡）"));
            s.Run("click 治疗 @2", "click 复活 @2");
            Assert.Contains("√ 已治疗。", s.Texts);
            s.Run("click 复活 @3");
            Assert.Contains("√ 已请求复活。", s.Texts);
            // Me → him moves Alice to Bob at (3, 0, 0), and him → me brings Carl to her. Bob then
            // goes to the truck at (0, 0, -20) and Alice to the extraction point at (30, 0, 10).
            s.Run("click 传送 @2", "click 我 → 他", "click 传送 @3", "click 他 → 我", "click 传送 @2", "click 送卡车", "click 传送 @1", "click 送撤离点");
            Assert.Contains("√ 目标已送到撤离点。", s.Texts);
            s.Run("click 击杀 @2");
            Assert.Contains("√ 已击杀。", s.Texts);
            var state = s.Run("state");
            Assert.Contains("player: Alice 100/100 local host at (30.0, 0.0, 10.0)", state);
            Assert.Contains("player: Bob 0/100 dead at (0.0, 0.0, -20.0)", state);
            Assert.Contains("player: Carl 100/100 at (3.0, 0.0, 0.0)", state);

            // The search ignores case, so ca keeps only Carl.
            s.Run("click 搜索玩家", "type ca");
            Assert.True(s.Shows("<b>Carl</b>"));
            Assert.False(s.Shows("<b>Alice</b>") || s.Shows("<b>Bob</b>"));
        }

        [Fact]
        public void SpawnTabsMakeTheChosenItemsAtTheDropPointAndEnemiesAfterTheCountdown()
        {
            using var s = new HostSession();
            s.Run("key F8", "click 生成物品");
            // Before a level is hosted, the item tab reports the category unavailable.
            Assert.True(s.Shows("该类目不可用"));
            s.Run("host", "load level", "player Alice 100 100", "player Bob 40 100", "click 搜索物品", "type gr");
            // Filtering by gr leaves only Grenade, and a hint asks for an entry to be picked
            // first.
            Assert.True(s.Shows("Grenade") && s.Shows("请先从上方选择一个条目。"));
            Assert.False(s.Shows("Health Pack"));
            // The count slider is found from its label so the drag lands on its track.
            var track = At("数量");
            // With Bob as the target and the count dragged up, spawning gives 20 grenades at Bob's
            // (3, 0, 0).
            s.Run("click Grenade", "click Bob", "click 目标玩家 @2", "drag " + Point(track.x + 198, track.y + 12) + " " + Point(track.x + 220, track.y + 12), "click 生成");
            Assert.Contains("√ 已生成 20 个 Grenade。", s.Texts);
            Assert.Contains("object: Grenade(Clone) at (3.0, 0.0, 0.0)", s.Run("state"));
            Assert.Equal(20, Copies("Grenade"));

            // The second drawn text with that label is the spawn button; the first is the tab.
            s.Run("click 生成敌人", "click Headman", "click 卡车", "click 生成敌人 @2");
            // The message says enemies spawn in 3 seconds and a countdown shows. Nothing exists
            // until 3.5 seconds pass, and then 20 appear at the truck.
            Assert.True(s.Shows("敌人将在 3 秒后生成") && s.Shows("敌人生成倒计时"));
            Assert.Equal(0, Copies("Headman"));
            s.Run("wait 3.5");
            Assert.Contains("object: Headman(Clone) at (0.0, 0.0, -20.0)", s.Run("state"));
            Assert.Equal(20, Copies("Headman"));
        }

        [Fact]
        public void WorldTabChangesMoneyShopScenesLayersExtractionAndMap()
        {
            using var s = new HostSession();
            s.Run("key F8", "click 世界回合", "click 读取金钱");
            // Without a level the read fails, saying the money manager was not found in the scene.
            Assert.Contains("× 读取金钱失败：场景中未找到金钱管理器。", s.Texts);
            s.Run("load level", "click 0", "type 1234", "click 设定金钱");
            Assert.Contains("money: 1234 ", s.Run("state"));
            // Reading takes the game's current money, so 777 set outside the panel shows up.
            UnityEngine.Object.FindObjectOfType<RoundManager>().money = 777;
            s.Run("click 读取金钱");
            Assert.Contains("777", s.Texts);
            var slider = At("金钱");
            // Dragging the money slider well to the right sets 999999.
            s.Run("drag " + Point(slider.x + 100, slider.y + 14) + " " + Point(slider.x + 160, slider.y + 14), "click 设定金钱");
            Assert.Contains("money: 999999 ", s.Run("state"));
            Flip(s, "免费商店");
            // Each number field is clicked by its shown 0 and then typed into. The "切换" buttons
            // switch level 2, shop 1 and arena 3, and "设置 @2" sets 4 layers, since the first "设置"
            // is the settings tab. Scrolling brings the extraction buttons into view.
            s.Run("click 0", "type 2", "click 切换 @1", "click 0", "type 1", "click 切换 @2", "click 0", "type 3", "click 切换 @3",
                "click 0", "type 4", "click 设置 @2", "scroll 层数进度 1", "click 直接完成撤离", "scroll 层数进度 -1");
            // Completing before activating fails with a message saying no extraction point is in
            // progress.
            Assert.Contains("× 没有进行中的撤离点（请先激活）。", s.Texts);
            s.Run("scroll 层数进度 1", "click 激活下一撤离点", "click 直接完成撤离", "click 揭示地图");
            var state = s.Run("state");
            // The free shop shows as prices ×0.
            Assert.Contains("money: 999999 · levels completed: 4 · level 2 · shop 1 (prices ×0) · arena 3 · map revealed", state);
            Assert.Contains("extraction: Extraction Point A completed", state);
        }

        [Fact]
        public void CheatTogglesSwitchOnAndOffAndAreRememberedOverARestart()
        {
            using var s = Level("Alice 100 100", "Bob 100 100");
            var alice = UnityEngine.Object.FindObjectsOfType<PlayerController>().Single(p => p.playerName == "Alice");
            s.Run("key F8", "click 作弊开关");
            Flip(s, "无敌");
            // The message means god mode is on, and Bob is left untouched.
            Assert.True(s.Shows("无敌：已开启。"));
            Assert.True(alice.godMode);
            Assert.Contains("player: Bob 100/100 at", s.Run("state"));
            Flip(s, "无敌");
            Assert.False(alice.godMode);
            Flip(s, "锁血");
            alice.playerHealth.health = 30;
            // Lock health works frame by frame: one frame puts Alice back at 100, and once the
            // toggle is off her health stays at 30.
            s.Run("frames 1");
            Assert.Equal(100, alice.playerHealth.health);
            Flip(s, "锁血");
            alice.playerHealth.health = 30;
            s.Run("frames 1");
            Assert.Equal(30, alice.playerHealth.health);

            s.Run("click 设置");
            // With toggle memory on, the god mode set afterwards is back one frame into the new
            // level after the restart.
            Flip(s, "开关记忆持久化");
            s.Run("click 作弊开关");
            Flip(s, "无敌");
            s.Restart();
            s.Run("host", "load level", "player Alice 100 100", "frames 1");
            Assert.Contains("player: Alice 100/100 god", s.Run("state"));
        }

        [Fact]
        public void LateJoinTabShowsTheAddOnAndWritesItsOptionsToItsConfig()
        {
            using var s = new HostSession();
            s.Run("key F8", "click 中途加入");
            // The tab shows the add-on with its version, the room as not in a room, and
            // compatibility as not yielded.
            Assert.True(s.Shows("● StarLink LateJoin  v1.4.2") && s.Shows("房间：未在房间中") && s.Shows("兼容 未让位"));
            Flip(s, "显示玩家加入名单");
            s.Run("click 3", "key Backspace", "type 5", "key Return", "click 320", "type .5", "key Return", "click [LJ]", "type x", "key Return");
            s.Run("scroll 刷新 10", "click Info", "click Debug");
            var cfg = s.ConfigFile("belraVel.StarLinkLateJoin.cfg");
            Assert.Contains("ShowPlayerList = false", cfg);
            Assert.Contains("PlayerListNamesPerLine = 5", cfg);
            Assert.Contains("PlayerListWidth = 320.5", cfg);
            Assert.Contains("PublicRoomPrefix = [LJ]x", cfg);
            Assert.Contains("ModLogLevel = Debug", cfg);

            // A second late-join plug-in makes the tab report the yield after the bridge's next
            // refresh.
            s.Run("plugin modderD.late", "wait 2", "scroll 日志等级 -10");
            Assert.True(s.Shows("兼容 已让位") && s.Shows("兼容模式已让位"));
            // With the add-on gone, the tab says the late-join mod was not detected and shows
            // where to install it.
            Chainloader.PluginInfos.Remove(LateJoinBridge.StarLinkGuid);
            s.Run("wait 2");
            Assert.True(s.Shows("○ 未检测到 中途加入模组") && s.Shows("放进 <b>BepInEx/plugins/</b>"));
        }

        [Fact]
        public void MenuKitLateJoinPageWritesTheAddOnsOptionsAndTheEnhancements()
        {
            using var s = new HostSession();
            // F6 opens the MenuKit menu, whose late-join page also says the add-on is loaded and
            // handling late joins.
            s.Run("key F6", "click 中途加入");
            Assert.True(s.Shows("● StarLink LateJoin  v1.4.2") && s.Shows("房间：未在房间中") && s.Shows("中途加入模组已加载，正在接管中途加入"));
            s.Run("click 显示玩家加入名单", "scroll 房间列表 5", "click 3", "key Backspace", "type 5");
            // Several apply buttons are drawn, so the one within 4 px of the names-per-line row is
            // picked.
            var apply = GUIRecorder.LastFrame.First(t => t.Text == "应用" && Math.Abs(t.Rect.y - At("每行名字数").y) < 4).Rect;
            s.Run("clickat " + Point(apply.center.x, apply.center.y), "scroll 名单宽度 9", "click Info", "click Debug", "scroll 日志等级 5", "click 迟到追赶补偿");
            var cfg = s.ConfigFile("belraVel.StarLinkLateJoin.cfg");
            Assert.Contains("ShowPlayerList = false", cfg);
            Assert.Contains("PlayerListNamesPerLine = 5", cfg);
            Assert.Contains("ModLogLevel = Debug", cfg);
            cfg = s.ConfigFile("RepoManagerMod.cfg");
            // Catch-up compensation is saved as on, and spawn protection keeps its 10 seconds.
            Assert.Contains("迟到追赶补偿 = true", cfg);
            Assert.Contains("出生保护秒数 = 10", cfg);
            // The page reports zero late joins this session.
            Assert.True(s.Shows("本次会话中途加入：0"));

            // As a client, clicking compensation again leaves the saved value on.
            s.Run("client", "load menu", "key F6", "click 中途加入", "click 迟到追赶补偿");
            Assert.Contains("迟到追赶补偿 = true", s.ConfigFile("RepoManagerMod.cfg"));
        }

        [Fact]
        public void ALateJoinerIsGuardedMovedCompensatedAndAnnouncedOnTheHud()
        {
            using var s = Level("Alice 100 100", "Bob 100 100 dead");
            s.Run("key F8", "click 中途加入", "scroll 刷新 10");
            // Compensation is turned on and spawn protection set to 2 seconds. The panel is then
            // closed so the banner is checked on its own.
            Flip(s, "迟到追赶补偿");
            s.Run("click 10", "key Backspace", "key Backspace", "type 2", "key Return", "key F8");
            var cfg = s.ConfigFile("RepoManagerMod.cfg");
            Assert.Contains("迟到追赶补偿 = true", cfg);
            Assert.Contains("出生保护秒数 = 2", cfg);
            // Money 1000 and three completed levels are the base for the join.
            UnityEngine.Object.FindObjectOfType<RoundManager>().money = 1000;
            UnityEngine.Object.FindObjectOfType<RunManager>().levelsCompleted = 3;

            s.Run("wait 1", "player Carol 100 100", "wait 1");
            // The banner names the joiner, gives layer 4 as three completed levels plus one, and
            // counts 3 players including Carol.
            const string text = "「Carol」中途加入了房间 · 第 4 层 · 3 人";
            Assert.Contains(text, s.Texts);
            // The banner is drawn near the top, y below 100, while the panel is closed.
            Assert.True(At(text).y < 100 && !s.Shows("REPO 管理器"));
            var state = s.Run("state");
            // Carol is protected by god mode at (1.5, 0, 1.5). Money rises from 1000 to 1250, a
            // join sound plays and the banner text is raised as an event.
            Assert.Contains("player: Carol 100/100 god at (1.5, 0.0, 1.5)", state);
            Assert.Contains("money: 1250 ", state);
            Assert.Contains("sounds: join", state);
            Assert.Contains("event: 173: " + text, state);

            // Two seconds later, three after the join, the 2-second protection has ended.
            s.Run("wait 2");
            Assert.Contains("player: Carol 100/100 at", s.Run("state"));
            s.Run("key F8", "scroll 补偿基础金额 5");
            // The tab counts one late join this session and names Carol as the latest.
            Assert.True(s.Shows("本次会话检测到中途加入 <b>1</b> 人    ·    最近：Carol 加入"));
        }

        [Fact]
        public void SettingsAreSavedAndTakeEffectAtOnce()
        {
            using var s = new HostSession();
            // Replacing F8 with 5 is refused as an unrecognised key name.
            s.Run("key F8", "click 设置", "click F8", "key Backspace", "key Backspace", "type 5", "click 应用");
            Assert.True(s.Shows("× 无法识别的按键名"));
            // Once F9 is applied, F8 no longer closes the panel; F9 closes it and then opens it
            // again.
            s.Run("click 5", "key Backspace", "type F9", "click 应用", "key F8");
            Assert.True(s.Shows("热键 F9"));
            s.Run("key F9");
            Assert.Empty(s.Texts);
            s.Run("key F9");
            Flip(s, "仅主机可用");
            Flip(s, "主机开放给其他玩家");
            Flip(s, "开关记忆持久化");
            // Debug logging is now on, so switching tabs writes a log line.
            Flip(s, "调试日志");
            var font = At("字体大小");
            // Dragging the font size slider far right sets it to 28.
            s.Run("drag " + Point(font.x + 102, font.y + 14) + " " + Point(font.x + 700, font.y + 14), "click 玩家管理");
            Assert.Contains("[面板] 切换到 Tab=Players", s.Log);
            // Every changed setting appears in the saved config file.
            var cfg = s.ConfigFile("RepoManagerMod.cfg");
            Assert.Contains("面板热键 = F9", cfg);
            Assert.Contains("仅主机可用 = false", cfg);
            Assert.Contains("主机开放给其他玩家 = true", cfg);
            Assert.Contains("字体大小 = 28", cfg);
            Assert.Contains("开关记忆持久化 = true", cfg);
            Assert.Contains("调试日志 = true", cfg);
        }
    }
}
