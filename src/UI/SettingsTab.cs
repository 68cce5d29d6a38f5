/*
 * Draws the settings page top to bottom, advancing y by fixed steps per row, and writes changes
 * straight into PluginConfig entries. The entries cover the panel hotkey parsed from typed text,
 * the host-only and open-to-others access flags, font size, toggle memory and debug logging. Every
 * change except font size is announced through PanelState.Notify.
 */
using System;
using RepoManagerMod.Core;
using UnityEngine;

namespace RepoManagerMod.UI;

internal sealed class SettingsTab
{
    /// <summary>
    /// Text being edited, kept across frames so typing is not overwritten by the config value each
    /// redraw.
    /// </summary>
    private string _hotkeyInput;

    public void Draw(PluginConfig config, PermissionManager permission, PanelState state, Rect area)
    {
        float y = area.y;
        int w = (int)(area.width - 16);
        Widgets.FeedbackBanner(new Rect(area.x, y, w, 28), state);
        y += 40;

        // —— 热键 ——
        Widgets.SectionTitle(new Rect(area.x, y, 200, 26), "面板热键");
        y += 38;
        GUI.Label(new Rect(area.x, y, 120, 28), "当前热键",
            Widgets.Label(14, Theme.TextSecondary, TextAnchor.MiddleLeft));
        // Seeded only while null, so a hotkey changed elsewhere is not shown here while this
        // instance holds text.
        _hotkeyInput ??= config.PanelHotkey.Value.ToString();
        _hotkeyInput = GUI.TextField(new Rect(area.x + 128, y, 140, 28), _hotkeyInput);
        if (GUI.Button(new Rect(area.x + 284, y, 90, 28), "应用"))
        {
            // Case-insensitive enum name parse; numeric text that names no key and a comma list of
            // names (which the parse would merge into one value) are refused too, and a failed
            // parse leaves the config unchanged and shows an error instead.
            if (!_hotkeyInput.Contains(',') && Enum.TryParse<KeyCode>(_hotkeyInput, true, out var key) && Enum.IsDefined(typeof(KeyCode), key))
            {
                config.PanelHotkey.Value = key;
                state.Notify($"面板热键已设为 {key}", true);
            }
            else
            {
                state.Notify("无法识别的按键名（如 F3 / Insert / BackQuote）。", false);
            }
        }
        GUI.Label(new Rect(area.x + 390, y, 300, 28), "也可直接编辑 config/RepoManagerMod.cfg",
            Widgets.Label(12, Theme.TextDisabled, TextAnchor.MiddleLeft));
        y += 46;

        // —— 权限 ——
        Widgets.SectionTitle(new Rect(area.x, y, 200, 26), "权限");
        y += 38;
        // Widgets.Toggle reports a click through the out flag rather than a new value, so each
        // caller flips its config entry itself.
        Widgets.Toggle(new Rect(area.x, y, w, 32), "仅主机可用", "关闭后已装模组的其他玩家也能打开面板。",
            config.HostOnly.Value, true, out var fired);
        if (fired) { config.HostOnly.Value = !config.HostOnly.Value; permission.Refresh(); state.Notify("已切换「仅主机可用」。", true); }
        y += 42;
        // The same flag variable is reused for every toggle; each out call overwrites it before it
        // is read.
        Widgets.Toggle(new Rect(area.x, y, w, 32), "主机开放给其他玩家", "仅在「仅主机可用」关闭时生效。",
            config.HostOpenToOthers.Value, true, out fired);
        if (fired) { config.HostOpenToOthers.Value = !config.HostOpenToOthers.Value; permission.Refresh(); state.Notify("已切换「主机开放」。", true); }
        y += 46;

        // —— UI ——
        Widgets.SectionTitle(new Rect(area.x, y, 200, 26), "界面");
        y += 38;
        // Range 12 to 28; the value is written only when the slider reports a change, so the
        // config is not rewritten every frame.
        int size = Widgets.SliderRow(new Rect(area.x, y, w, 28), "字体大小", config.FontSize.Value, 12, 28, out var sizeChanged);
        if (sizeChanged) config.FontSize.Value = size;
        y += 44;

        // —— 通用 ——
        Widgets.SectionTitle(new Rect(area.x, y, 200, 26), "通用");
        y += 38;
        Widgets.Toggle(new Rect(area.x, y, w, 32), "开关记忆持久化", "开启后作弊开关状态下次启动自动恢复。",
            config.RememberToggles.Value, true, out fired);
        if (fired) { config.RememberToggles.Value = !config.RememberToggles.Value; state.Notify("已切换「开关记忆」。", true); }
        y += 42;
        Widgets.Toggle(new Rect(area.x, y, w, 32), "调试日志", "输出反射探测与功能可用性详细日志。",
            config.DebugLog.Value, true, out fired);
        if (fired) { config.DebugLog.Value = !config.DebugLog.Value; state.Notify("已切换「调试日志」。", true); }
    }
}
