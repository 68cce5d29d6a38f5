/*
 * Lays out the main window each frame while PanelState.IsOpen is set. It re-centers the window for
 * the current screen, then draws the background, the title bar with search and close button, the
 * left navigation, the active tab through TabRenderer, and the status bar. Navigation and the
 * close button write back into the shared PanelState, which the next frame reads.
 */
using RepoManagerMod.Core;
using RepoManagerMod.UI;
using UnityEngine;

namespace RepoManagerMod.UI;

/// <summary>面板主窗口：标题 / 左侧导航 / 右侧标签绘制 / 底部状态栏。</summary>
internal sealed class PanelWindow
{
    readonly PanelState _state;
    readonly PluginConfig _config;
    readonly PermissionManager _permission;
    readonly HotkeyManager _hotkey;
    readonly TabRenderer _renderer;

    /// <summary>
    /// Replaced by FitToScreen before every draw, so this starting value is never shown.
    /// </summary>
    Rect _window = new Rect(120, 80, 960, 600);   // 初始窗口；每帧按屏幕自适应

    public PanelWindow(PanelState state, PluginConfig config, PermissionManager permission,
        HotkeyManager hotkey, TabRenderer renderer)
    {
        _state = state;
        _config = config;
        _permission = permission;
        _hotkey = hotkey;
        _renderer = renderer;
    }

    public void Draw()
    {
        if (!_state.IsOpen) return;
        FitToScreen();

        Theme.DrawPanelBackground(_window);
        DrawTitleBar();
        DrawNav();

        // The content area skips a 16 px margin, the 134 px nav column and a 16 px gap on the left
        // plus 16 px on the right (182 px in all). It also leaves 56 px of title bar above and 44
        // px for the status bar below.
        var content = new Rect(
            _window.x + 16f + 134f + 16f,
            _window.y + 56f,
            _window.width - (16f + 134f + 16f + 16f),
            _window.height - 56f - 44f);
        _renderer.DrawContent(_state, _config, _permission, content);

        DrawStatusBar();
    }

    void FitToScreen()
    {
        // 按当前分辨率重新约束并居中，避免窗口超出屏幕。
        var w = Mathf.Min(960f, Screen.width - 40);
        var h = Mathf.Min(600f, Screen.height - 40);
        _window = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
    }

    // ---- 标题栏（标题 + 搜索栏 + × 关闭） -----------------------------------

    void DrawTitleBar()
    {
        GUI.Label(new Rect(_window.x + 16, _window.y + 12, 200, 30), "<b>REPO 管理器</b>  <color=#FF5A36>+</color>",
            Widgets.Label(_config.FontSize.Value + 2, Theme.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold));

        // The search box starts past the title at x + 166 and ends 144 px before the right edge,
        // leaving room for the close button.
        var search = new Rect(_window.x + 150f + 16f, _window.y + 12f, _window.width - 150f - 160f, 30f);
        _state.SearchText = Widgets.SearchBox(search, _state.SearchText, "搜索玩家 / 物品 / 敌人…");

        var close = new Rect(_window.xMax - 44f, _window.y + 10f, 30f, 30f);
        // Closing only clears IsOpen; from the next frame on, Draw returns early.
        if (Widgets.ActionButton(close, "×", true))
            _state.IsOpen = false;
    }

    // ---- 左侧侧边导航（7 个按钮） --------------------------------------------

    void DrawNav()
    {
        // The label and tab arrays are matched by index and must stay the same length and order;
        // buttons step 52 px, so seven of them span 364 px below the title bar.
        var labels = new[] { "玩家管理", "生成物品", "生成敌人", "世界回合", "作弊开关", "中途加入", "设置" };
        var tabs = new[] { PanelTab.Players, PanelTab.SpawnItems, PanelTab.SpawnEnemies, PanelTab.World, PanelTab.Cheats, PanelTab.LateJoin, PanelTab.Settings };

        var x = _window.x + 16f;
        var y = _window.y + 56f;
        for (var i = 0; i < tabs.Length; i++)
        {
            if (Widgets.NavButton(new Rect(x, y, 134f, 44f), labels[i], _state.ActiveTab == tabs[i]))
                _state.SwitchTo(tabs[i]);
            y += 52f;
        }
    }

    // ---- 底部状态栏 ----------------------------------------------------------

    void DrawStatusBar()
    {
        var r = new Rect(_window.x, _window.yMax - 36f, _window.width, 36f);
        GUI.DrawTexture(r, Theme.RoundedRect(8f, Theme.GlassFillAlt, 128), ScaleMode.StretchToFill);

        // Status text is two points smaller than the configured font size.
        var fs = _config.FontSize.Value - 2;
        GUI.Label(new Rect(r.x + 16f, r.y, 120f, r.height), $"热键 {_hotkey.CurrentKey}",
            Widgets.Label(fs, Theme.TextSecondary));
        GUI.Label(new Rect(r.x + 120f, r.y, 120f, r.height), _permission.IsHost ? "★ 主机位" : "非主机",
            Widgets.Label(fs, _permission.IsHost ? Theme.Accent : Theme.TextDisabled));
        GUI.Label(new Rect(r.x + 260, r.y, 160f, r.height), _permission.CanUsePanel ? "● 已就绪" : "○ 无权限",
            Widgets.Label(fs, _permission.CanUsePanel ? Theme.HealthBar : Theme.TextDisabled));
        GUI.Label(new Rect(r.xMax - 120, r.y, 100f, r.height), "设置", Widgets.Label(fs, Theme.TextSecondary, TextAnchor.MiddleRight));
    }
}
