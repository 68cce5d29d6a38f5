/*
 * Draws the late-join mod's settings page each frame from one running y coordinate that every
 * helper advances past what it drew, with all sizes multiplied by the widget scale. It first
 * refreshes the bridge, then shows a status card, then that mod's options grouped by section, then
 * this panel's own enhancement settings. Changes to options go through the bridge, and its success
 * flag and message become a panel notification. Enhancement values are written straight into the
 * plugin config. Text typed for numeric and string options is held in a per-option buffer until
 * Apply is pressed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RepoManagerMod.Core;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// 「星链」页：接入「中途加入模组」（StarLink）。
    ///
    /// 两块内容：
    /// ① 中途加入模组的配置项按一级分组铺进来（布尔开关 / 枚举下拉 / 整数、浮点数、字符串输入框），
    ///    不支持的项显示原因。
    /// ② 本面板独有的增强开关（出生保护/延迟传送、加入时追赶进度、加入广播/音效）。
    /// </summary>
    internal sealed class StarLinkMenuPage : MenuKitPage
    {
        private readonly MenuKitRuntime _rt;
        private readonly LateJoinBridge _bridge;
        private readonly RepoManagerMod.Modules.LateJoinEnhancements _enh;
        private readonly PanelState _state;
        private readonly PluginConfig _config;
        private readonly PermissionManager _perm;

        public override string Id => "starlink";
        public override string TitleKey => "menu.starlink";
        public override string PathKey => "menu.starlink";

        public StarLinkMenuPage(MenuKitRuntime rt, LateJoinBridge bridge, RepoManagerMod.Modules.LateJoinEnhancements enh,
                                PanelState state, PluginConfig config, PermissionManager perm)
        {
            _rt = rt;
            _bridge = bridge;
            _enh = enh;
            _state = state;
            _config = config;
            _perm = perm;
            // The saved collapsed state is read only when a plugin config was passed; with a null
            // config the page starts expanded.
            Collapsed = config != null && rt.Config.ReadCollapsed(Id);
        }

        public override void OnShow()
        {
            // Opening the page forces a refresh, and any exception is only logged so showing the
            // page never throws.
            try { _bridge.Refresh(force: true); }
            catch (Exception ex) { Log.Warn("[MenuKit] 中途加入模组刷新失败: " + ex.Message); }
        }

        // 本版已识别的一级分组顺序；未识别的「其他（本版未识别）」排最后
        private static readonly string[] SectionOrder = { "常规", "房间列表", "玩家加入名单", "迟到加入行为", "高级（谨慎使用）", "调试", "其他（本版未识别）" };
        /// <summary>
        /// Holds typed text keyed by "lj_" plus the option key. Once a field has been drawn it
        /// keeps the user's text across frames, so the live value is not re-read until Apply
        /// removes the entry.
        /// </summary>
        private readonly Dictionary<string, string> _buf = new Dictionary<string, string>();

        public override void Draw(Rect content)
        {
            // Runs a non-forced refresh every frame; the bridge decides whether this does any
            // work.
            _bridge.Refresh(false);
            float s = MenuKitWidgets.Scale;
            // Controls drawn before the dropdown overlay would take its clicks, so edits wait while
            // it is open.
            bool allowed = _perm.CanUsePanel && !MenuKitWidgets.IsDropdownOpen;
            float y = content.y;

            MenuKitWidgets.PageHeader(new Rect(content.x, y, content.width, 76f * s),
                MenuKitLoc.T("menu.starlink"), MenuKitLoc.T("menu.starlink.desc"), IsHighlighted);
            // 88 is the 76-high header plus a 12 gap.
            y += 88f * s;
            DrawStatus(content, ref y, s);

            if (!_bridge.IsInstalled)
            {
                MenuKitWidgets.Section(new Rect(content.x, y, content.width, 24f * s), MenuKitLoc.T("menu.starlink.notInstalled"), false);
                y += 32f * s;
            }
            else
            {
                // Sections are drawn in SectionOrder, so an option whose Section matches no entry
                // there is never shown. Each section rescans the full option list, and a section
                // with no options draws nothing, not even its heading.
                foreach (string sec in SectionOrder)
                {
                    var items = new List<LateJoinOption>();
                    foreach (LateJoinOption o in _bridge.Options)
                        if (o.Section == sec) items.Add(o);
                    if (items.Count == 0) continue;
                    MenuKitWidgets.Section(new Rect(content.x, y, content.width, 24f * s), sec, false);
                    y += 30f * s;
                    foreach (LateJoinOption o in items) y = DrawOption(o, content, y, s, allowed);
                    y += 4f * s;
                }
            }

            MenuKitWidgets.Section(new Rect(content.x, y, content.width, 24f * s), MenuKitLoc.T("menu.starlink.enhancements"), false);
            y += 30f * s;
            y = DrawEnhancements(content, y, s, allowed);
            MenuKitWidgets.Label(new Rect(content.x, y, content.width, 30f * s), MenuKitLoc.T("menu.starlink.footer"), true);
        }

        // ---- 状态面板 -------------------------------------------------------------------------

        private void DrawStatus(Rect content, ref float y, float s)
        {
            // The card is a fixed 92 high: three text rows start at offsets 8, 36 and 60, and the
            // refresh button sits in the right 120 of the card's width.
            var box = new Rect(content.x, y, content.width, 92f * s);
            MenuKitWidgets.Card(box);
            string headline = _bridge.IsInstalled
                ? "● " + _bridge.DisplayName + "  v" + _bridge.Version
                : "○ " + MenuKitLoc.T("menu.starlink.notInstalled");
            GUI.Label(new Rect(box.x + 12f * s, box.y + 8f * s, box.width - 120f * s, 26f * s), headline,
                _bridge.IsInstalled ? MenuKitWidgets.Styles.Title : MenuKitWidgets.Styles.Muted);
            GUI.Label(new Rect(box.x + 12f * s, box.y + 36f * s, box.width - 120f * s, 22f * s),
                MenuKitLoc.T("menu.starlink.room") + "：" + _bridge.RoomText, MenuKitWidgets.Styles.Label);
            // When the mod is installed, the third row shows yielded or active; otherwise it shows
            // the bridge's status reason.
            GUI.Label(new Rect(box.x + 12f * s, box.y + 60f * s, box.width - 120f * s, 22f * s),
                _bridge.IsInstalled
                    ? (_bridge.CompatibilityYielded ? MenuKitLoc.T("menu.starlink.yielded") : MenuKitLoc.T("menu.starlink.active"))
                    : _bridge.StatusReason,
                MenuKitWidgets.Styles.Muted);

            // A manual refresh forces a re-read and always posts a success notification.
            if (MenuKitWidgets.Button(new Rect(box.xMax - 96f * s, box.y + 10f * s, 82f * s, 28f * s),
                MenuKitLoc.T("menu.starlink.refresh"), true, false, false))
            {
                _bridge.Refresh(force: true);
                _state.Notify("已刷新中途加入模组状态", true);
            }
            // 若让出了兼容键，显示原因
            if (!string.IsNullOrEmpty(_bridge.YieldReason))
                GUI.Label(new Rect(box.x + 12f * s, box.yMax - 18f * s, box.width - 24f * s, 18f * s),
                    MenuKitLoc.T("menu.starlink.yieldReason") + "：" + _bridge.YieldReason, MenuKitWidgets.Styles.Muted);
            // Advances y by the card height plus a 10 gap.
            y += 92f * s + 10f * s;
        }

        // ---- 单个配置项的控件 -------------------------------------------------------------------

        private float DrawOption(LateJoinOption o, Rect content, float y, float s, bool allowed)
        {
            // A control is editable only with panel permission and an option the bridge marks
            // supported.
            bool editable = allowed && o.Supported;
            // A bool option is always drawn as a toggle, only greyed out when it is not editable.
            // Other kinds show the Reason text in place of a control when unsupported.
            if (o.Kind == LateJoinOptionKind.Bool)
            {
                bool v = o.BoolValue;
                // GUI.enabled is global IMGUI state, so each branch sets it back to true, or every
                // later control on the page would stay disabled.
                GUI.enabled = editable;
                // Toggle returns true only on a change, with v updated through ref, so the bridge
                // is called once per click.
                if (MenuKitWidgets.Toggle(new Rect(content.x, y, content.width, 28f * s), (o.Danger ? "⚠ " : "") + o.Label, ref v))
                {
                    (bool Success, string Message) res = _bridge.SetBool(o.Key, v);
                    _state.Notify(o.Label + "：" + res.Message, res.Success);
                }
                GUI.enabled = true;
                // Control rows take 34 and unsupported rows take 32, scaled.
                return y + 34f * s;
            }
            GUI.Label(new Rect(content.x, y, 210f * s, 26f * s), (o.Danger ? "⚠ " : "") + o.Label, MenuKitWidgets.Styles.Label);
            if (!o.Supported)
            {
                GUI.Label(new Rect(content.x + 220f * s, y, content.width - 220f * s, 26f * s), o.Reason, MenuKitWidgets.Styles.Muted);
                return y + 32f * s;
            }
            if (o.Kind == LateJoinOptionKind.Enum)
            {
                int idx = o.EnumIndex;
                GUI.enabled = editable;
                // "lj_" plus the option key gives each dropdown a distinct id. A null name list
                // becomes an empty array.
                if (MenuKitWidgets.Dropdown(new Rect(content.x + 220f * s, y, content.width - 220f * s, 28f * s),
                    "lj_" + o.Key, "", o.EnumNames ?? new string[0], ref idx))
                {
                    (bool Success, string Message) res = _bridge.SetEnumIndex(o.Key, idx);
                    _state.Notify(o.Label + "：" + res.Message, res.Success);
                }
                GUI.enabled = true;
                return y + 34f * s;
            }
            // Int / Float / String → 输入框 +「应用」
            string bufKey = "lj_" + o.Key;
            if (!_buf.TryGetValue(bufKey, out string val)) val = ValueText(o);
            // The field spans from the 220 label column to 110 short of the right edge, which
            // leaves an 8 gap, the 86 button and a 16 margin. With width 600 and scale 1 it is 270
            // wide, and it is never narrower than 80 unscaled pixels.
            var fieldRect = new Rect(content.x + 220f * s, y, Mathf.Max(80f, content.width - 330f * s), 28f * s);
            GUI.enabled = editable;
            val = MenuKitWidgets.TextField(fieldRect, val, 64);
            _buf[bufKey] = val;
            if (MenuKitWidgets.Button(new Rect(fieldRect.xMax + 8f * s, y, 86f * s, 28f * s), MenuKitLoc.T("menu.starlink.apply"), true, true, false))
            {
                (bool Success, string Message) res;
                // Text that does not parse as an integer falls back to the current IntValue, so
                // "abc" resends the old value. Float and String text is passed to the bridge
                // unparsed.
                if (o.Kind == LateJoinOptionKind.Int) res = _bridge.SetInt(o.Key, ParseInt(val, o.IntValue));
                else if (o.Kind == LateJoinOptionKind.Float) res = _bridge.SetString(o.Key, val);   // Float 按字符串送
                else res = _bridge.SetString(o.Key, val);
                _state.Notify(o.Label + "：" + res.Message, res.Success);
                // Clearing the buffer makes the next frame show the bridge's current value through
                // ValueText.
                _buf.Remove(bufKey);
            }
            GUI.enabled = true;
            return y + 34f * s;
        }

        private static string ValueText(LateJoinOption o)
        {
            switch (o.Kind)
            {
                case LateJoinOptionKind.Int: return o.IntValue.ToString(CultureInfo.InvariantCulture);
                // "0.###" keeps at most three decimals: 1.5 gives "1.5", 2.0 gives "2", and
                // 0.12345 gives "0.123".
                case LateJoinOptionKind.Float: return o.FloatValue.ToString("0.###", CultureInfo.InvariantCulture);
                default: return o.StringValue ?? "";
            }
        }

        private static int ParseInt(string text, int fallback)
        {
            // Parses invariantly, allowing surrounding whitespace and a leading sign. Empty text,
            // overflow and non-digits all return the fallback.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : fallback;
        }

        // ---- 本面板独有的增强开关 ---------------------------------------------------------------

        private float DrawEnhancements(Rect content, float y, float s, bool allowed)
        {
            GUI.enabled = allowed;
            bool guard = _config.EnhSpawnGuard.Value;
            if (MenuKitWidgets.Toggle(new Rect(content.x, y, content.width, 28f * s), MenuKitLoc.T("menu.starlink.guard"), ref guard))
                _config.EnhSpawnGuard.Value = guard;
            y += 32f * s;
            // The seconds slider and teleport toggle only take rows while the guard is on, so
            // everything below moves up when it is off.
            if (guard)
            {
                float sec = _config.EnhSpawnGuardSeconds.Value;
                var newSec = MenuKitWidgets.Slider(new Rect(content.x, y, content.width, 28f * s), MenuKitLoc.T("menu.starlink.guardSeconds"), sec, 0f, 30f);
                // The 0.01 threshold keeps slider jitter from rewriting the config every frame.
                // The stored value is rounded to a whole number, so 7.6 is stored as 8.
                if (Mathf.Abs(newSec - sec) > 0.01f) _config.EnhSpawnGuardSeconds.Value = Mathf.RoundToInt(newSec);
                y += 32f * s;
                bool tele = _config.EnhSpawnGuardTeleport.Value;
                if (MenuKitWidgets.Toggle(new Rect(content.x, y, content.width, 28f * s), MenuKitLoc.T("menu.starlink.guardTeleport"), ref tele))
                    _config.EnhSpawnGuardTeleport.Value = tele;
                y += 32f * s;
            }
            bool catchUp = _config.EnhCatchUp.Value;
            if (MenuKitWidgets.Toggle(new Rect(content.x, y, content.width, 28f * s), MenuKitLoc.T("menu.starlink.catchUp"), ref catchUp))
                _config.EnhCatchUp.Value = catchUp;
            y += 32f * s;
            if (catchUp)
            {
                GUI.Label(new Rect(content.x, y, 220f * s, 26f * s), MenuKitLoc.T("menu.starlink.catchUpBase"), MenuKitWidgets.Styles.Label);
                // The field is fed from the config value every frame, so only accepted edits
                // survive.
                string vBase = MenuKitWidgets.TextField(new Rect(content.x + 230f * s, y, 100f * s, 26f * s), _config.EnhCatchUpBase.Value.ToString(CultureInfo.InvariantCulture), 128);
                // Text is accepted only if it parses, is non-negative and differs from the stored
                // value. Clearing the field fails to parse, so it snaps back to the stored number.
                // Typing "05" stores 5, and the field then shows "5".
                if (int.TryParse(vBase, out int nBase) && nBase >= 0 && nBase != _config.EnhCatchUpBase.Value) _config.EnhCatchUpBase.Value = nBase;
                y += 32f * s;
                GUI.Label(new Rect(content.x, y, 220f * s, 26f * s), MenuKitLoc.T("menu.starlink.catchUpPerLayer"), MenuKitWidgets.Styles.Label);
                string vStep = MenuKitWidgets.TextField(new Rect(content.x + 230f * s, y, 100f * s, 26f * s), _config.EnhCatchUpPerLayer.Value.ToString(CultureInfo.InvariantCulture), 128);
                if (int.TryParse(vStep, out int nStep) && nStep >= 0 && nStep != _config.EnhCatchUpPerLayer.Value) _config.EnhCatchUpPerLayer.Value = nStep;
                y += 32f * s;
            }
            bool bcast = _config.EnhBroadcast.Value;
            if (MenuKitWidgets.Toggle(new Rect(content.x, y, content.width, 28f * s), MenuKitLoc.T("menu.starlink.broadcast"), ref bcast))
                _config.EnhBroadcast.Value = bcast;
            y += 32f * s;
            bool snd = _config.EnhBroadcastSound.Value;
            if (MenuKitWidgets.Toggle(new Rect(content.x, y, content.width, 28f * s), MenuKitLoc.T("menu.starlink.sound"), ref snd))
                _config.EnhBroadcastSound.Value = snd;
            y += 32f * s;
            GUI.enabled = true;
            // With no enhancements module, the row shows 0 joins and "—".
            GUI.Label(new Rect(content.x, y, content.width, 22f * s),
                MenuKitLoc.T("menu.starlink.joinedThisSession") + "：" + (_enh != null ? _enh.JoinedCount : 0) + "    ·    " + (_enh != null ? _enh.LastEventText : "—"),
                MenuKitWidgets.Styles.Muted);
            return y + 28f * s;
        }

        public override IEnumerable<MenuSearchEntry> SearchEntries()
        {
            // The page itself is always searchable, and the extra entry exists only while the mod
            // is installed. Both entries navigate to this page.
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.starlink"), MenuKitLoc.T("menu.starlink"), () => _rt.GoTo(this));
            if (_bridge != null && _bridge.IsInstalled)
                yield return new MenuSearchEntry(MenuKitLoc.T("menu.starlink.forceOpen"), MenuKitLoc.T("menu.starlink") + " / 迟到加入行为", () => _rt.GoTo(this));
        }
    }

    internal static class ThemeParseExtensions
    {
        /// <summary>
        /// Passes Graphite to MenuThemes.Parse as the theme to use for input it does not recognise.
        /// </summary>
        public static MenuThemeId ParseTheme(this string value) => MenuThemes.Parse(value, MenuThemeId.Graphite);
    }
}
