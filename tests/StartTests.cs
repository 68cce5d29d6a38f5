/*
 * The start's jobs through the host: the plug-in loads, F6/F7 open the windows with Escape's
 * order, and the cursor and the game's input are taken and given back.
 */
using UnityEngine;
using Xunit;

namespace RepoManagerMod.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginLoadsWritesItsConfigAndRegistersTheRoomsPage()
        {
            // Building the session alone loads the plug-in, which writes the log lines and the
            // config file.
            using var s = new HostSession();
            Assert.Contains("已加载；F6 主面板 / F7 快速面板", s.Log);
            Assert.Contains("注册页面 rooms", s.Log);
            Assert.Contains("[MenuKit]", s.ConfigFile("priveria.repomanager.cfg"));
            s.Run("key F6");
            Assert.True(s.Shows("公开房间"));
        }

        [Fact]
        public void F6AndF7OpenAndCloseTheWindows()
        {
            using var s = new HostSession();
            s.Run("key F6");
            Assert.True(s.Shows("快捷操作") && s.Shows("控件展示") && s.Shows("Esc 返回"));
            s.Run("key F6");
            // An empty Texts means nothing is drawn, so a second F6 closes the main window.
            Assert.Empty(s.Texts);
            s.Run("key F7");
            Assert.True(s.Shows("收藏"));
            Assert.False(s.Shows("控件展示"));
            // F6 while the quick panel is open switches straight to the main window.
            s.Run("key F6");
            Assert.True(s.Shows("控件展示"));
            // F6 closes the main window, then F7 opens the quick panel and a second F7 closes it.
            s.Run("key F6", "key F7", "key F7");
            Assert.Empty(s.Texts);
        }

        [Fact]
        public void EscapeClearsTheSearchThenGoesBackThenCloses()
        {
            using var s = new HostSession();
            s.Run("key F7", "key Escape");
            Assert.Empty(s.Texts);
            // In the main window, the first Escape only clears the search and leaves the settings
            // page open.
            s.Run("key F6", "click 设置", "click 搜索模组", "type zz", "key Escape");
            Assert.True(s.Shows("搜索模组") && s.Shows("主页  /  设置"));
            // The second Escape goes back to the home page and the third closes the window.
            s.Run("key Escape");
            Assert.False(s.Shows("主页  /  设置"));
            Assert.True(s.Shows("快捷操作"));
            s.Run("key Escape");
            Assert.Empty(s.Texts);
        }

        [Fact]
        public void OpenWindowFreesTheCursorAndBlocksPlayerInputUntilClosed()
        {
            using var s = new HostSession();
            // Loading a level locks the cursor, giving a locked state to compare against.
            s.Run("load level", "frames 2");
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            s.Run("key F6", "frames 2");
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Assert.False(InputManager.instance.PlayerInputEnabled);
            // Closing the window locks the cursor again and turns player input back on.
            s.Run("key F6", "frames 2");
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.True(InputManager.instance.PlayerInputEnabled);
        }
    }
}
