/*
 * The public rooms page through the host: the scan from the main menu, totals, rows, filter,
 * copy, refresh, the failures each scan can end with, and the game's own list.
 */
using RepoManagerMod.Core;
using Xunit;

namespace RepoManagerMod.Tests
{
    public class RoomsTests
    {
        /// <summary>
        /// Clears the static RoomStore before building a session, because that store outlives each
        /// HostSession and old rooms, errors or a running scan would otherwise leak between tests.
        /// It runs the setup commands first, then opens F6, clicks the rooms entry and gives it
        /// five frames.
        /// </summary>
        static HostSession Open(params string[] setup)
        {
            RoomStore.Rooms.Clear();
            RoomStore.HasData = false;
            RoomStore.Error = null;
            RoomStore.Scanning = false;
            var s = new HostSession();
            s.Run(setup);
            s.Run("key F6", "click 公开房间", "frames 5");
            return s;
        }

        [Fact]
        public void ScanShowsTotalsRowsFilterAndCopies()
        {
            using var s = Open("room Alpha 2 6", "room Bravo 6 6", "room Charlie 1 4 closed");
            Assert.True(s.Shows("来源：模组扫描"));
            // The total 9 is the sum of the first number on each room line (2 + 6 + 1).
            Assert.Contains("9", s.Texts);
            Assert.True(s.Shows("房间号 Alpha") && s.Shows("房间号 Charlie"));
            // The typed "br" still matches "Bravo", so the name filter ignores case, and it hides
            // Alpha.
            s.Run("click 按房间名", "type br");
            Assert.True(s.Shows("房间号 Bravo"));
            Assert.False(s.Shows("房间号 Alpha"));
            s.Run("click 房间号 Bravo");
            Assert.Equal("Bravo", UnityEngine.GUIUtility.systemCopyBuffer);
            Assert.True(s.Shows("已复制房间名：Bravo"));
            // After the scan, Photon is reported as disconnected and offline.
            Assert.Contains("photon: Disconnected offline", s.Run("state"));
        }

        [Fact]
        public void RefreshScansAgain()
        {
            using var s = Open("room Alpha 2 6");
            // Delta is added after the first scan, so it can only appear through the refresh.
            s.Run("room Delta 3 8", "click 刷新", "frames 5");
            Assert.True(s.Shows("房间号 Delta"));
        }

        [Fact]
        public void LevelRefusesEmptyLobbyAndSilentLobbyEndWithTheirTexts()
        {
            // A loaded level stands in for being outside the main menu, so the scan is refused.
            using (var s = Open("load level"))
            {
                s.Run("click 刷新");
                Assert.True(s.Shows("只能在大厅（主菜单）扫描"));
            }
            // With no room commands, the scan finds an empty lobby.
            using (var s = Open())
                Assert.True(s.Shows("大厅里没有房间"));
            using (var s = Open("lobby silent"))
            {
                // A silent lobby stays on the connecting text until the wait ends it with a
                // timeout.
                Assert.True(s.Shows("正在连接 Photon 大厅"));
                s.Run("wait 16");
                Assert.True(s.Shows("连接超时"));
            }
        }

        [Fact]
        public void GameListIsShownWithItsSource()
        {
            using var s = Open("room Alpha 2 6");
            // The game's own list replaces the scan's rows, and the source label changes with it.
            s.Run("room Echo 1 6", "gamelist", "frames 5");
            Assert.True(s.Shows("来源：游戏列表"));
            Assert.True(s.Shows("房间号 Echo"));
        }
    }
}
