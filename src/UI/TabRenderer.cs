/*
 * Holds one instance of each tab page. On each call it draws a card, opens a fixed-height scroll
 * view, dispatches to the active tab with a full-height rect in scroll-local coordinates, then
 * closes the view. Scroll offsets are stored per tab in PanelState, so switching tabs restores
 * each page's position. The managers are public fields assigned from outside before drawing.
 */
using RepoManagerMod.Core;
using RepoManagerMod.Modules;
using UnityEngine;

namespace RepoManagerMod.UI;

/// <summary>
/// 按当前选中 Tab 把内容画进滚动视图。全部 IMGUI（OnGUI 线程内）。
/// </summary>
internal sealed class TabRenderer
{
    /// <summary>
    /// Tab instances live as long as the renderer, so per-tab fields such as teleport toggles and
    /// typed hotkey text persist between frames.
    /// </summary>
    private readonly PlayersTab _players = new();
    private readonly SpawnItemsTab _items = new();
    private readonly SpawnEnemiesTab _enemies = new();
    private readonly WorldTab _world = new();
    private readonly CheatsTab _cheats = new();
    private readonly LateJoinTab _lateJoin = new();
    private readonly SettingsTab _settings = new();

    /// Tab 内容区的完整高度（决定滚动条是否出现）。
    private const float ContentHeight = 1600;

    public void DrawContent(PanelState state, PluginConfig config, PermissionManager permission, Rect area)
    {
        // 外层卡片
        Theme.DrawCard(area);
        // Insets the content 12 pixels on every side of the card.
        var inner = new Rect(area.x + 12, area.y + 12, area.width - 24, area.height - 24);

        // 滚动区：可见区受 inner 限制（Widgets.VisibleArea），内容完整高度 ContentHeight。
        var view = new Rect(inner.x, inner.y, inner.width, inner.height);
        // Published through Widgets before any tab draws, so widgets see the visible region of the
        // scroll view.
        Widgets.VisibleArea = view;
        // 18 pixels narrower to leave room for the vertical scrollbar; anything a tab draws below
        // 1600 pixels cannot be scrolled to.
        var content = new Rect(0, 0, inner.width - 18, ContentHeight);
        var scroll = state.Scroll(state.ActiveTab);
        // BeginScrollView returns the offset updated by this frame's input.
        scroll = GUI.BeginScrollView(view, scroll, content);

        // Origin is 0,0 because inside the scroll view coordinates are relative to the content
        // rect.
        var full = new Rect(0, 0, content.width, ContentHeight);
        switch (state.ActiveTab)
        {
            case PanelTab.Players: _players.Draw(Players, state, config, permission, full); break;
            case PanelTab.SpawnItems: _items.Draw(Spawn, Players, state, config, permission, full); break;
            case PanelTab.SpawnEnemies: _enemies.Draw(Spawn, Players, state, config, permission, full); break;
            case PanelTab.World: _world.Draw(World, state, config, permission, full); break;
            case PanelTab.Cheats: _cheats.Draw(Cheats, state, config, permission, full); break;
            case PanelTab.LateJoin: _lateJoin.Draw(LateJoinBridge, Enhancements, state, config, permission, full); break;
            case PanelTab.Settings: _settings.Draw(config, permission, state, full); break;
        }

        // Must pair with BeginScrollView; the offset is saved after it so this frame's scrolling
        // persists for the tab.
        GUI.EndScrollView();
        state.SetScroll(state.ActiveTab, scroll);
    }

    // 由外部注入。
    public PlayerManager Players = null!;
    public SpawnManager Spawn = null!;
    public WorldManager World = null!;
    public CheatManager Cheats = null!;
    public LateJoinBridge LateJoinBridge = null!;
    public LateJoinEnhancements Enhancements = null!;
}
