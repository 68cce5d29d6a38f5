/*
 * The host panel's core jobs, with the classes built as the start builds them (one GameBridge, the
 * managers on it, a PluginConfig) over the host's level scene: players, spawning, world, cheats and
 * the late-join bridge. The join enhancements run inside the start, so their job is tested there
 * (PanelJobTests).
 */
using System.Linq;
using BepInEx.Bootstrap;
using Photon.Pun;
using RepoManagerMod.Core;
using RepoManagerMod.Modules;
using UnityEngine;
using Xunit;

namespace RepoManagerMod.Tests
{
    public class PanelCoreTests
    {
        /// <summary>
        /// Finds the one player with that name; Single throws if there is none or more than one.
        /// </summary>
        static PlayerController P(string name) => Object.FindObjectsOfType<PlayerController>().Single(p => p.playerName == name);
        static Vector3 Pos(string name) => P(name).transform.position;
        /// <summary>
        /// Unity names each instantiated copy after its source with "(Clone)" appended, so this
        /// gathers the position of every spawned copy of NAME.
        /// </summary>
        static Vector3[] Copies(string name) => Object.FindObjectsOfType<Transform>().Where(t => t.name == name + "(Clone)").Select(t => t.position).ToArray();

        /// <summary>A level with these players, hosted in a Photon room as the panel is used.</summary>
        static HostSession Level(params string[] players)
        {
            var s = new HostSession();
            s.Run("host", "load level");
            // Each player line gives a name, health, maximum health and an optional dead flag. The
            // first player listed is the local host.
            s.Run(players.Select(p => "player " + p).ToArray());
            return s;
        }

        [Fact]
        public void PlayersAreListedAndHealedRevivedKilledAndMovedByIndex()
        {
            using var s = Level("Alice 100 100", "Bob 40 100", "Carl 0 100 dead");
            var players = new PlayerManager(new GameBridge());
            // Acting on index 0 fails before any list has been read.
            Assert.False(players.Heal(0).Item1);
            var list = players.GetPlayers();
            Assert.Equal(new[] { "Alice", "Bob", "Carl" }, list.Select(p => p.Name));
            // Alice, added first, is both the local player and the host.
            Assert.True(list[0].IsLocal && list[0].IsHost && !list[1].IsLocal && !list[1].IsHost);
            Assert.Equal((40, 100, false), (list[1].Health, list[1].MaxHealth, list[1].IsDead));
            Assert.True(list[2].IsDead);

            // Heal brings Bob from 40 to 100, Revive brings Carl back at 100, and Kill leaves
            // Alice at 0, as the state dump confirms.
            Assert.True(players.Heal(1).Item1);
            Assert.True(players.Revive(2).Item1);
            Assert.True(players.Kill(0).Item1);
            var state = s.Run("state");
            Assert.Contains("player: Alice 0/100 dead", state);
            Assert.Contains("player: Bob 100/100 at", state);
            Assert.Contains("player: Carl 100/100 at", state);

            // Alice moves to Bob, who stands at (3, 0, 0).
            Assert.True(players.TeleportLocalToTarget(1).Item1);
            Assert.Equal(new Vector3(3, 0, 0), Pos("Alice"));
            // Bob then goes to the truck at (0, 0, -20), and Carl comes to Alice at (3, 0, 0).
            // Alice goes on to the extraction point at (30, 0, 10).
            Assert.True(players.SendToTruck(1).Item1);
            Assert.True(players.TeleportTargetToLocal(2).Item1);
            Assert.True(players.SendToExtraction(0).Item1);
            Assert.Equal(new[] { new Vector3(30, 0, 10), new Vector3(0, 0, -20), new Vector3(3, 0, 0) }, new[] { Pos("Alice"), Pos("Bob"), Pos("Carl") });

            // Only three players exist, so index 3 is out of range; the message means invalid
            // player index.
            var stale = players.Kill(3);
            Assert.False(stale.Item1);
            Assert.Contains("玩家索引无效", stale.Item2);
        }

        [Fact]
        public void CataloguesSpawnAtEachPositionAndEnemiesWaitForTheCountdown()
        {
            using var s = Level("Alice 100 100", "Bob 100 100");
            // Emptying the decor list leaves that catalogue with nothing to enumerate.
            Object.FindObjectOfType<ObjectPlacer>().decor.Clear();
            var spawn = new SpawnManager(new GameBridge());
            Assert.Equal(new[] { "Health Pack", "Grenade", "Flashlight" }, spawn.GetItems().Select(e => e.Id));
            Assert.Equal(new[] { "Gold Vase", "Diamond" }, spawn.GetValuables().Select(e => e.Id));
            Assert.Equal(new[] { "Huntsman", "Headman" }, spawn.GetEnemies().Select(e => e.Id));
            var decor = spawn.Status(SpawnKind.Decor);
            Assert.False(decor.Supported);
            // The reason means no spawnable entries could be enumerated.
            Assert.Contains("未能枚举到可生成条目", decor.Reason);

            var grenade = spawn.GetItems()[1];
            // Fifty are requested, but twenty copies appear, all at the local player's position,
            // the origin.
            Assert.True(spawn.Spawn(grenade, 50, -1, SpawnPosition.LocalPlayer).ok);
            Assert.Equal(Enumerable.Repeat(Vector3.zero, 20), Copies("Grenade"));
            var vase = spawn.GetValuables()[0];
            // Target index 1 is Bob at (3, 0, 0), and the truck and extraction drops land at (0,
            // 0, -20) and (30, 0, 10).
            Assert.True(spawn.Spawn(vase, 1, 1, SpawnPosition.TargetPlayer).ok);
            Assert.True(spawn.Spawn(vase, 1, -1, SpawnPosition.Truck).ok);
            Assert.True(spawn.Spawn(vase, 1, -1, SpawnPosition.Extraction).ok);
            Assert.Equal(new[] { new Vector3(3, 0, 0), new Vector3(0, 0, -20), new Vector3(30, 0, 10) }, Copies("Gold Vase"));
            // A random drop lands within 3 units of the local player.
            Assert.True(spawn.Spawn(spawn.GetItems()[0], 1, -1, SpawnPosition.Random).ok);
            Assert.InRange(Vector3.Distance(Copies("Health Pack").Single(), Pos("Alice")), 0f, 3f);
            // With two players, index 2 is out of range; the message means invalid target player
            // index.
            var badTarget = spawn.Spawn(vase, 1, 2, SpawnPosition.TargetPlayer);
            Assert.False(badTarget.ok);
            Assert.Contains("目标玩家索引无效", badTarget.msg);

            // Enemies are not made at once: the message says they spawn in 3 seconds.
            var enemy = spawn.Spawn(spawn.GetEnemies()[0], 2, -1, SpawnPosition.Truck);
            Assert.True(enemy.ok);
            Assert.Contains("3 秒后生成", enemy.msg);
            // The countdown runs on the time passed to Update. 2.9 seconds is not enough, but the
            // extra 0.2 brings it to 3.1 and both enemies appear at the truck.
            spawn.Update(2.9f);
            Assert.Empty(Copies("Huntsman"));
            spawn.Update(0.2f);
            Assert.Equal(new[] { new Vector3(0, 0, -20), new Vector3(0, 0, -20) }, Copies("Huntsman"));
            Assert.Contains("object: Huntsman(Clone) at", s.Run("state"));
        }

        [Fact]
        public void WorldReadsAndChangesMoneyShopScenesLevelsExtractionAndMap()
        {
            using var s = new HostSession();
            var world = new WorldManager(new GameBridge());
            // With no level loaded there is no money manager, and the message says so.
            var none = world.SetMoney(5);
            Assert.False(none.ok);
            Assert.Contains("未找到金钱管理器", none.message);

            s.Run("load level");
            Assert.True(world.SetMoney(1234).ok);
            Assert.True(world.ReadMoney(out int money).ok);
            Assert.Equal(1234, money);
            var shop = Object.FindObjectOfType<Shop>();
            shop.priceMultiplier = 1.5f;
            // Free shop sets the multiplier to 0, and turning it off restores the 1.5 that was
            // there before.
            Assert.True(world.SetFreeShop(true).ok);
            Assert.Equal(0f, shop.priceMultiplier);
            Assert.True(world.SetFreeShop(false).ok);
            Assert.Equal(1.5f, shop.priceMultiplier);
            // Indexes 2, 1 and 3 for level, shop and arena are what the state line reports
            // afterwards.
            Assert.True(world.SwitchLevel(2).ok && world.SwitchShop(1).ok && world.SwitchArena(3).ok);
            Assert.True(world.SetCompletedLayers(4).ok);
            Assert.True(world.RevealMap().ok);
            Assert.Contains("money: 1234 · levels completed: 4 · level 2 · shop 1 (prices ×1.5) · arena 3 · map revealed", s.Run("state"));

            // Completing fails while no extraction point is active.
            Assert.False(world.CompleteExtraction().ok);
            // Points activate in order, A then B. Once both are used, a third activation fails.
            Assert.True(world.ActivateNextExtraction().ok);
            Assert.True(world.CompleteExtraction().ok);
            Assert.True(world.ActivateNextExtraction().ok);
            Assert.False(world.ActivateNextExtraction().ok);
            var state = s.Run("state");
            Assert.Contains("extraction: Extraction Point A completed", state);
            Assert.Contains("extraction: Extraction Point B active", state);

            // SetInstanceProp converts a double and a numeric string to the field's float type.
            Assert.True(GameReflector.SetInstanceProp(shop, "priceMultiplier", 0.25).Success);
            Assert.Equal(0.25f, shop.priceMultiplier);
            Assert.True(GameReflector.SetInstanceProp(shop, "priceMultiplier", "0.75").Success);
            Assert.Equal(0.75f, shop.priceMultiplier);
        }

        [Fact]
        public void CheatsSwitchOnTheLocalPlayerAndComeBackWhenRemembered()
        {
            using var s = Level("Alice 100 100", "Bob 100 100");
            var config = new PluginConfig();
            var cheats = new CheatManager(new GameBridge(), config);
            // The two toggles are god mode and lock health, in that order.
            Assert.Equal(new[] { "无敌", "锁血" }, cheats.GetToggles().Select(t => t.Label));
            Assert.True(cheats.Set(CheatManager.GodMode, true).ok);
            // Only the local player, Alice, gets god mode.
            Assert.True(P("Alice").playerHealth.godMode && !P("Bob").playerHealth.godMode);
            Assert.True(cheats.Set(CheatManager.GodMode, false).ok);
            Assert.False(P("Alice").playerHealth.godMode);

            Assert.True(cheats.Set(CheatManager.LockHealth, true).ok);
            P("Alice").playerHealth.health = 30;
            // With lock health on, Tick puts health back to 100, the maximum. Once it is off, 30
            // stays.
            cheats.Tick();
            Assert.Equal(100, P("Alice").playerHealth.health);
            Assert.True(cheats.Set(CheatManager.LockHealth, false).ok);
            P("Alice").playerHealth.health = 30;
            cheats.Tick();
            Assert.Equal(30, P("Alice").playerHealth.health);

            cheats.Set(CheatManager.GodMode, true);
            // Without remembering toggles, god mode comes back off after a restart.
            s.Restart();
            Assert.False(new CheatManager(new GameBridge(), new PluginConfig()).GetToggles()[0].On);
            // Turning RememberToggles on through a new PluginConfig and restarting brings back the
            // god mode set earlier, once a level with Alice is loaded.
            config = new PluginConfig();
            config.RememberToggles.Value = true;
            s.Restart();
            s.Run("host", "load level", "player Alice 100 100");
            Assert.True(new CheatManager(new GameBridge(), new PluginConfig()).GetToggles()[0].On);
        }

        [Fact]
        public void LabelStylesAreKeptApartByTheirAlpha()
        {
            var solid = RepoManagerMod.UI.Widgets.Label(14, new Color(1, 1, 1, 1));
            var faded = RepoManagerMod.UI.Widgets.Label(14, new Color(1, 1, 1, 0.5f));
            // Two labels that differ only in alpha each keep their own alpha, so no style is
            // shared between them.
            Assert.Equal((1f, 0.5f), (solid.normal.textColor.a, faded.normal.textColor.a));
        }

        [Fact]
        public void LateJoinBridgeMirrorsTheAddOnsOptionsYieldAndRoom()
        {
            using var s = new HostSession();
            var bridge = new LateJoinBridge();
            // Passing true forces the add-on's options to be read again now.
            bridge.Refresh(true);
            Assert.True(bridge.IsInstalled);
            var arena = bridge.Find("AllowInArena");
            // The section text means late-join behaviour.
            Assert.Equal(("迟到加入行为", LateJoinOptionKind.Bool, false), (arena.Section, arena.Kind, arena.BoolValue));
            // ModLogLevel is read as an enum choice at index 4, and PlayerListWidth as the float
            // 320.
            Assert.Equal(4, bridge.Find("ModLogLevel").EnumIndex);
            Assert.Equal(320f, bridge.Find("PlayerListWidth").FloatValue);
            var grace = bridge.Find("JoinGraceSeconds");
            // An option this version does not know goes to a section meaning other, not recognised
            // in this version, and is marked unsupported.
            Assert.Equal(("其他（本版未识别）", false), (grace.Section, grace.Supported));
            // SetBool updates the mirrored value and writes it to the add-on's config file.
            Assert.True(bridge.SetBool("AllowInArena", true).ok);
            Assert.True(bridge.Find("AllowInArena").BoolValue);
            Assert.Contains("AllowInArena = true", s.ConfigFile("belraVel.StarLinkLateJoin.cfg"));
            // Outside a room, the room text means not in a room and no yield reason is set.
            Assert.Equal("未在房间中", bridge.RoomText);
            Assert.Equal("", bridge.YieldReason);

            // Hosting with a second late-join plug-in loaded makes the bridge yield. The reason
            // names that plug-in and says it yielded automatically, and the room reads public,
            // open, one of six.
            s.Run("host", "plugin modderD.late");
            bridge.Refresh(true);
            Assert.True(bridge.CompatibilityYielded);
            Assert.Contains("modderD.late", bridge.YieldReason);
            Assert.Contains("已自动让位", bridge.YieldReason);
            Assert.Equal("公开 · 开放 · 1/6", bridge.RoomText);

            // Removing the add-on from the loaded plug-ins makes the bridge report it missing,
            // with a hint to put it in BepInEx/plugins/.
            Chainloader.PluginInfos.Remove(LateJoinBridge.StarLinkGuid);
            bridge.Refresh(true);
            Assert.False(bridge.IsInstalled);
            Assert.Contains("放进 BepInEx/plugins/", bridge.StatusReason);
        }
    }
}
