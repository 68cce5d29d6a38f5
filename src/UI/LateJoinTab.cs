/*
 * Mirrors the late-join add-on's options through LateJoinBridge and adds this mod's own
 * enhancement settings, all laid out by a running y cursor that every helper advances by ref. Draw
 * refreshes the bridge and stacks the status card and an optional compatibility notice. It then
 * draws either the missing-add-on card or one section per SectionOrder entry, followed by the
 * enhancements, the dropdown popup and its pending pick. Edits reach the bridge or the ConfigEntry
 * values only on a toggle click or an Enter keypress, and each result is reported through
 * PanelState.Notify.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using RepoManagerMod.Core;
using RepoManagerMod.Modules;
using UnityEngine;

namespace RepoManagerMod.UI;

/// <summary>
/// 「中途加入」标签 —— 把中途加入模组的配置项**镜像**出来，
/// 并把本模组提供的播报 / 出生保护 / 追赶补偿作为独立一节呈现。
/// </summary>
internal sealed class LateJoinTab
{
    /// <summary>
    /// Rows are 32 px tall on a 36 px pitch, leaving a 4 px gap; section heights are counted in
    /// multiples of RowStep.
    /// </summary>
    const float RowH = 32f;
    const float RowStep = 36f;

    // 镜像分组顺序。
    static readonly string[] SectionOrder =
    {
        "常规", "房间列表", "玩家加入名单", "迟到加入行为",
        "高级（谨慎使用）", "调试", "其他（本版未识别）"
    };

    /// <summary>
    /// Runs inside an IMGUI pass, since the widgets and the Enter check read Event.current; allowed
    /// (CanUsePanel) gates every edit while the controls still draw.
    /// </summary>
    public void Draw(LateJoinBridge bridge, LateJoinEnhancements enh,
        PanelState state, PluginConfig config, PermissionManager permission, Rect area)
    {
        // 每帧刷新一次选项。
        bridge.Refresh();
        // While a field has focus the buffers below keep the typed text.
        state.TextFieldFocused = GUIUtility.keyboardControl != 0;

        // Controls drawn before the dropdown popup would take its clicks, so edits wait while it
        // is open.
        var allowed = permission.CanUsePanel && string.IsNullOrEmpty(Widgets.OpenKey);
        var cursor = area.y;

        Widgets.FeedbackBanner(new Rect(area.x, cursor, area.width, 26f), state);
        cursor += 30f;

        DrawStatusCard(bridge, permission, state, area, ref cursor);

        // 兼容模式收口提示。
        if (bridge.IsInstalled && !string.IsNullOrEmpty(bridge.YieldReason))
        {
            // Shown only when the add-on is installed and gave a non-empty reason. The strip is
            // accent-colored when the add-on has yielded and secondary-colored otherwise, and the
            // card takes 52 px plus an 8 px gap.
            var r = new Rect(area.x, cursor, area.width, 52f);
            Theme.DrawCard(r);
            GUI.DrawTexture(new Rect(r.x + 8, r.y + 8, 3, RowStep), Theme.RoundedRect(1.5f,
                bridge.CompatibilityYielded ? Theme.Accent : Theme.TextSecondary, 128), ScaleMode.StretchToFill);
            var head = bridge.CompatibilityYielded ? "<b><color=#FF5A36>兼容模式已让位：中途加入模组不接管中途加入</color></b>  " : "<b>兼容提示</b>  ";
            GUI.Label(new Rect(r.x + 18, r.y + 4, r.width - 30, 44), head + bridge.YieldReason,
                Widgets.LabelWrap(12, Theme.TextSecondary));
            cursor += 60f;
        }

        // Without the add-on there are no mirrored options, so only the install hint and the
        // enhancements, which use their own config, are drawn before returning.
        if (!bridge.IsInstalled)
        {
            DrawMissingCard(bridge, area, ref cursor);
            DrawEnhancements(enh, config, state, allowed, area, ref cursor);
            Widgets.DrawDropdownPopup(area);
            return;
        }

        // Sections are drawn in SectionOrder, empty ones are skipped, and options whose Section
        // matches none of these names are never shown.
        foreach (var section in SectionOrder)
        {
            var opts = Slice(bridge.Options, section);
            if (opts.Count == 0) continue;
            DrawSection(section, opts, bridge, state, allowed, area, ref cursor);
            cursor += 4f;
        }

        DrawEnhancements(enh, config, state, allowed, area, ref cursor);

        // 可滚动单选浮层放在各行之后绘制，保证覆盖在所有行上方。
        Widgets.DrawDropdownPopup(area);
        // ConsumePick yields the option key and index chosen in the popup; success shows a fixed
        // log-level message, and failure shows the bridge's text.
        if (Widgets.ConsumePick(out var owner, out var pick))
        {
            var (ok, text) = bridge.SetEnumIndex(owner, pick);
            state.Notify(ok ? "日志等级已更新" : text, ok);
        }
    }

    // ---- 状态卡 ------------------------------------------------------------

    void DrawStatusCard(LateJoinBridge bridge, PermissionManager permission,
        PanelState state, Rect area, ref float y)
    {
        var r = new Rect(area.x, y, area.width, 94f);
        Theme.DrawCard(r);
        var inset = 12f;
        var head = bridge.IsInstalled ? $"● {bridge.DisplayName}  v{bridge.Version}" : "○ 未检测到 中途加入模组";
        GUI.Label(new Rect(r.x + inset, r.y + 6, r.width - 140f, 24f), head,
            Widgets.Label(15, bridge.IsInstalled ? Theme.TextPrimary : Theme.TextDisabled, TextAnchor.MiddleLeft, FontStyle.Bold));

        var capY = r.y + 38;
        var loadedChip = new Rect(r.x + inset, capY, 76f, 20f);
        Widgets.Chip(loadedChip,
            bridge.IsInstalled ? "已加载" : "未加载",
            bridge.IsInstalled ? Theme.HealthBar : Theme.TextDisabled,
            bridge.IsInstalled);
        var x = loadedChip.xMax + 8f;
        Widgets.Chip(new Rect(x, capY, 66f, 20f),
            permission.IsHost ? "主机端" : "非主机", permission.IsHost ? Theme.Accent : Theme.TextDisabled, false);
        x += 74f;
        // The compatibility chip shows a dash when the add-on isn't installed, and otherwise
        // yielded or not yielded.
        Widgets.Chip(new Rect(x, capY, 84f, 20f),
            $"兼容 {(bridge.IsInstalled ? bridge.CompatibilityYielded ? "已让位" : "未让位" : "—")}",
            bridge.CompatibilityYielded ? Theme.Accent : Theme.TextSecondary, false);

        var roomLine = bridge.IsInstalled
            ? $"房间：{bridge.RoomText}    ·    {bridge.DisplayName} 仅主机端生效，客户端用原版即可加入"
            : bridge.StatusReason;
        GUI.Label(new Rect(r.x + inset, r.y + 66f, r.width - 130f, 20f), roomLine,
            Widgets.Label(12, Theme.TextSecondary, TextAnchor.MiddleLeft, FontStyle.Normal));

        // 顶栏右侧放刷新按钮。
        var refreshButton = new Rect(r.xMax - 100f, r.y + 10f, 84f, 26f);
        if (Widgets.ActionButton(refreshButton, "刷新", true))
        {
            // Passing true to Refresh is the manual rescan path, unlike the plain per-frame call
            // at the top of Draw.
            bridge.Refresh(true);
            state.Notify("已重新扫描中途加入模组状态");
        }
        y += 102f;
    }

    void DrawMissingCard(LateJoinBridge bridge, Rect area, ref float y)
    {
        var r = new Rect(area.x, y, area.width, 74f);
        Theme.DrawCard(r);
        GUI.Label(new Rect(r.x + 12, r.y + 8, r.width - 24, 58f),
            "把 <b>中途加入模组 dll</b> 放进 <b>BepInEx/plugins/</b> 后重启游戏，本页会自动接管它的配置。\n" +
            "<color=#9FB6C4>中途加入模组是主机端模组：只有主机需要装；加入方用原版客户端即可中途进房。\n" +
            "下面的「增强」不依赖中途加入模组，配置会保留，装上后立即生效。</color>",
            Widgets.LabelWrap(12, Theme.TextSecondary));
        y += 84f;
    }

    // ---- 镜像一节选项 ------------------------------------------------------

    void DrawSection(string title, List<LateJoinOption> opts,
        LateJoinBridge bridge, PanelState state, bool allowed, Rect area, ref float y)
    {
        Widgets.SectionTitle(new Rect(area.x, y, 340f, 24f), title);
        y += 28f;

        // 两列排布开关 / 计数；字符串 / 日志等级独占一行。
        var bools = new List<LateJoinOption>();
        var nums = new List<LateJoinOption>();
        float colW;
        foreach (var o in opts)
        {
            if (o.Kind == LateJoinOptionKind.Bool) bools.Add(o);
            else if (o.Kind == LateJoinOptionKind.Int || o.Kind == LateJoinOptionKind.Float) nums.Add(o);
        }
        colW = (area.width - 14f) / 2f;

        for (var i = 0; i < bools.Count; i++)
        {
            var o = bools[i];
            var col = i % 2; var row = i / 2;
            var r = new Rect(area.x + col * colW, y + row * RowStep, colW - 8f, RowH);
            var usable = allowed && o.Supported;
            Widgets.Toggle(r, o.Label, o.Description, o.BoolValue, usable, o.Danger, out var clicked);
            if (clicked)
            {
                var (ok, text) = bridge.SetBool(o.Key, !o.BoolValue);
                state.Notify($"{o.Label}：{text}", ok);
                Log.Info($"[中途加入] {o.Label} → {!o.BoolValue}：{text}");
            }
        }
        // Grid height rounds up to whole rows: five toggles give (5 + 1) / 2 = 3 rows, so y grows
        // by 108 px.
        if (bools.Count > 0) y += ((bools.Count + 1) / 2) * RowStep;

        for (var i = 0; i < nums.Count; i++)
        {
            var o = nums[i];
            var col = i % 2; var row = i / 2;
            var r = new Rect(area.x + col * colW, y + row * RowStep, colW - 8f, RowH);
            var usable = allowed && o.Supported;

            // While no text field is focused, the buffer is reset to the live value every frame so
            // outside changes show up; during typing, the buffer keeps the user's text. A float
            // option shows its own value and is sent as its text, as the MenuKit page sends it.
            var isFloat = o.Kind == LateJoinOptionKind.Float;
            var live = isFloat ? o.FloatValue.ToString() : o.IntValue.ToString();
            if (!state.TextFieldFocused)
                state.SetNumBuffer(o.Key, live);
            var buf = state.NumBuffer(o.Key, live);
            var newBuf = Widgets.IntRow(r, o.Label, buf, usable, 8);
            state.SetNumBuffer(o.Key, newBuf);

            // A value is sent only on an Enter keydown when the text parses as the option's number
            // and differs from the current one, so non-numeric input and unchanged numbers produce
            // no notification.
            var n = 0;
            if (usable && EnterPressed() && (isFloat ? float.TryParse(newBuf, out var f) && f != o.FloatValue : int.TryParse(newBuf, out n) && n != o.IntValue))
            {
                var (ok, text) = isFloat ? bridge.SetString(o.Key, newBuf) : bridge.SetInt(o.Key, n);
                state.Notify($"{o.Label}：{text}", ok);
            }
        }
        if (nums.Count > 0) y += ((nums.Count + 1) / 2) * RowStep;

        // Unsupported Bool options appear twice: as a disabled toggle in the grid and here as a
        // greyed line with their reason.
        foreach (var o in opts)
        {
            if (o.Kind == LateJoinOptionKind.String)
                y += DrawString(new Rect(area.x, y, area.width, RowH), o, bridge, state, allowed);
            else if (o.Kind == LateJoinOptionKind.Enum)
                y += DrawEnum(new Rect(area.x, y, area.width, RowH), o, bridge, state, allowed);
            else if (!o.Supported && o.Kind == LateJoinOptionKind.Bool)
            {
                GUI.Label(new Rect(area.x, y, area.width, 20f),
                    $"· {o.Label}（不可用）：{o.Reason}", Widgets.Label(12, Theme.TextDisabled));
                y += 22f;
            }
        }
    }

    float DrawString(Rect r, LateJoinOption o, LateJoinBridge bridge, PanelState state, bool allowed)
    {
        var usable = allowed && o.Supported;
        GUI.Label(new Rect(r.x, r.y, 170f, r.height), o.Label,
            Widgets.Label(14, usable ? Theme.TextSecondary : Theme.TextDisabled, TextAnchor.MiddleLeft, FontStyle.Normal));
        // The "s:" prefix keeps string buffers apart from numeric buffers that share the same
        // option key in PanelState.
        if (!state.TextFieldFocused) state.SetNumBuffer("s:" + o.Key, o.StringValue);
        var buf = state.NumBuffer("s:" + o.Key, o.StringValue);
        var box = new Rect(r.x + 176f, r.y + 2f, r.width - 176f, r.height - 4f);
        var newBuf = Widgets.TextField(box, buf, usable, 48, "");
        state.SetNumBuffer("s:" + o.Key, newBuf);

        // Committed like the numeric rows, on Enter with a changed value; the method returns
        // RowStep so the caller advances one row.
        if (usable && EnterPressed() && newBuf != o.StringValue)
        {
            var (ok, text) = bridge.SetString(o.Key, newBuf);
            state.Notify($"{o.Label}：{text}", ok);
        }
        return RowStep;
    }

    float DrawEnum(Rect r, LateJoinOption o, LateJoinBridge bridge, PanelState state, bool allowed)
    {
        var usable = allowed && o.Supported;
        GUI.Label(new Rect(r.x, r.y, 170f, r.height), o.Label,
            Widgets.Label(14, usable ? Theme.TextSecondary : Theme.TextDisabled, TextAnchor.MiddleLeft, FontStyle.Normal));
        var widgetR = new Rect(r.x + 176f, r.y + 2f, Mathf.Min(240f, r.width - 176f), r.height - 4f);
        // The dropdown only records the pick; it is applied later in Draw through ConsumePick,
        // after the popup has been drawn.
        Widgets.Dropdown(widgetR, o.Key, o.EnumIndex, o.EnumNames, usable);
        return RowStep;
    }

    // ---- 增强（本模组提供） -----------------------------------------------

    void DrawEnhancements(LateJoinEnhancements enh, PluginConfig config, PanelState state,
        bool allowed, Rect area, ref float y)
    {
        Widgets.SectionTitle(new Rect(area.x, y, 460f, 24f), "增强（本模组提供 · 独立于中途加入模组）");
        y += 28f;
        GUI.Label(new Rect(area.x, y, area.width, 20f),
            "中途加入模组负责「能进来」，这里负责「进来之后别遭罪」。三项互相独立，关掉任意一项不影响其它。",
            Widgets.Label(12, Theme.TextDisabled));
        y += 24f;

        var colW = (area.width - 14f) / 2f;

        // Each enhancement toggle writes its ConfigEntry directly, independent of the bridge.
        EnhToggle(new Rect(area.x, y, area.width, RowH), "迟到者出生保护", "进场无敌 N 秒，可选落到最近存活队友身边",
            config.EnhSpawnGuard, state, allowed);
        y += RowStep;
        // Input is clamped to 0–30 seconds: entering 45 stores 30, and because the notice in
        // DrawIntEntry reads the stored value, it reports 30.
        DrawIntEntry(new Rect(area.x, y, colW - 8f, RowH), "出生保护秒数", config.EnhSpawnGuardSeconds, state, allowed,
            v => config.EnhSpawnGuardSeconds.Value = Mathf.Clamp(v, 0, 30));
        Widgets.Toggle(new Rect(area.x + colW, y, colW - 8f, RowH),
            "出生时传送到队友身边", "", config.EnhSpawnGuardTeleport.Value, allowed, out var teleport);
        if (teleport) { config.EnhSpawnGuardTeleport.Value = !config.EnhSpawnGuardTeleport.Value; state.Notify("出生传送：" + (config.EnhSpawnGuardTeleport.Value ? "开" : "关")); }
        y += RowStep;

        EnhToggle(new Rect(area.x, y, area.width, RowH), "迟到追赶补偿", "已有进度时补发金钱：基础 + 每层系数 × 已完成层数",
            config.EnhCatchUp, state, allowed);
        y += RowStep;
        // Base and per-layer amounts are each clamped to 0–100000.
        DrawIntEntry(new Rect(area.x, y, colW - 8f, RowH), "补偿基础金额", config.EnhCatchUpBase, state, allowed,
            v => config.EnhCatchUpBase.Value = Mathf.Clamp(v, 0, 100000));
        DrawIntEntry(new Rect(area.x + colW, y, colW - 8f, RowH), "每层系数", config.EnhCatchUpPerLayer, state, allowed,
            v => config.EnhCatchUpPerLayer.Value = Mathf.Clamp(v, 0, 100000));
        y += RowStep;

        EnhToggle(new Rect(area.x, y, colW - 8f, RowH), "加入播报横幅", "HUD 顶部提示「XX 中途加入了房间」",
            config.EnhBroadcast, state, allowed);
        Widgets.Toggle(new Rect(area.x + colW, y, colW - 8f, RowH),
            "播报音效", "", config.EnhBroadcastSound.Value, allowed, out var sound);
        if (sound) { config.EnhBroadcastSound.Value = !config.EnhBroadcastSound.Value; state.Notify("播报音效：" + (config.EnhBroadcastSound.Value ? "开" : "关")); }

        // 本局最近一次事件 + 已见过的人数 —— 一目了然「这次有没有人来」。
        y += 38f;
        // enh may be null, in which case the count reads 0 and the last event shows a dash.
        GUI.Label(new Rect(area.x, y, area.width, 20f),
            $"本次会话检测到中途加入 <b>{enh?.JoinedCount ?? 0}</b> 人    ·    最近：{enh?.LastEventText ?? "—"}",
            Widgets.Label(12, Theme.TextSecondary, TextAnchor.MiddleLeft, FontStyle.Normal));
        y += 22f;
        GUI.Label(new Rect(area.x, y, area.width, 20f),
            "限制：横幅与补偿在主机端必然生效；跨客户端播报需对方也装本模组（PUN 事件接收端见 README）。",
            Widgets.Label(11, Theme.TextDisabled));
        y += 24f;
    }

    /// <summary>
    /// Shared by the three main switches: a click flips the entry and the notice states the new
    /// value.
    /// </summary>
    static void EnhToggle(Rect r, string label, string desc, ConfigEntry<bool> entry,
        PanelState state, bool allowed)
    {
        Widgets.Toggle(r, label, desc, entry.Value, allowed, out var clicked);
        if (clicked) { entry.Value = !entry.Value; state.Notify($"{label}：" + (entry.Value ? "已开启" : "已关闭")); }
    }

    static void DrawIntEntry(Rect r, string label, ConfigEntry<int> entry, PanelState state,
        bool allowed, System.Action<int> apply)
    {
        // Buffers are keyed by "c:" plus the label, keeping them apart from option-key and "s:"
        // buffers.
        if (!state.TextFieldFocused) state.SetNumBuffer("c:" + label, entry.Value.ToString());
        var buf = state.NumBuffer("c:" + label, entry.Value.ToString());
        var newBuf = Widgets.IntRow(r, label, buf, allowed, 8);
        state.SetNumBuffer("c:" + label, newBuf);
        // Every apply passed here does its own clamping, and the notice reports entry.Value after
        // it runs.
        if (allowed && EnterPressed() && int.TryParse(newBuf, out var n) && n != entry.Value)
        {
            apply(n);
            state.Notify($"{label} → " + entry.Value);
        }
    }

    // ---- 内部小工具 ----------------------------------------------------------

    static List<LateJoinOption> Slice(IReadOnlyList<LateJoinOption> all, string section)
    {
        // Keeps the bridge's option order within a section; returns an empty list when none match,
        // which Draw skips.
        var list = new List<LateJoinOption>();
        for (var i = 0; i < all.Count; i++)
            if (all[i].Section == section) list.Add(all[i]);
        return list;
    }

    static bool EnterPressed()
    {
        // Event.current can be null outside an IMGUI pass; only a KeyDown of Return or keypad
        // Enter counts.
        var e = Event.current;
        return e != null && e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter);
    }
}

/// <summary>List 上按 Id 查找的扩展。</summary>
internal static class ListExt
{
    /// <summary>
    /// Linear search that returns the first entry whose Id equals id; on no match, found is null
    /// and the result is false.
    /// </summary>
    public static bool TryFind(this System.Collections.Generic.List<SpawnEntry> list, string id, out SpawnEntry found)
    {
        foreach (var e in list) if (e.Id == id) { found = e; return true; }
        found = null; return false;
    }
}
