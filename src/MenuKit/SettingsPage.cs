/*
 * Draws the settings page in one top-to-bottom pass, advancing y after each block. The blocks are
 * a grid of theme cards, a scale slider, a language dropdown, two hotkey capture buttons, toggles
 * for input blocking and page memory, and a window reset button. Theme, scale, language and window
 * reset go through runtime methods. The two toggles and the captured hotkeys are written straight
 * to their config entries. Hotkey capture hands the runtime a callback, and that callback rejects
 * a key already bound to the other hotkey.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    // 设置页：主题 / 缩放 / 语言 / 热键 / 拦截开关。
    internal sealed class SettingsPage : MenuKitPage
    {
        public override string Id => "settings";
        public override string TitleKey => "menu.settings";
        public override int NavOrder => 30;
        public override string NavGlyph => "◎";

        private readonly MenuKitRuntime _rt;
        /// <summary>
        /// 0 means 中文 and 1 means English, matching the langs array in Draw.
        /// </summary>
        private int _langIndex;

        public SettingsPage(MenuKitRuntime rt)
        {
            _rt = rt;
            // Read once at construction: any stored value other than "en" maps to index 0.
            _langIndex = rt.Config.Language.Value == "en" ? 1 : 0;
        }

        public override void Draw(Rect content)
        {
            float s = MenuKitWidgets.Scale;
            float y = content.y;
            MenuKitWidgets.PageHeader(new Rect(content.x, y, content.width, 72f * s), MenuKitLoc.T("menu.settings"), MenuKitLoc.T("menu.settings.desc"), IsHighlighted);
            y += 86f * s;

            MenuKitWidgets.Section(new Rect(content.x, y, content.width, 22f * s), MenuKitLoc.T("menu.settings.appearance"), false);
            y += 30f * s;

            // 主题：卡片带色块预览
            float pad = 8f * s;
            // Uses three columns when the width exceeds 430*s, otherwise two.
            int cols = content.width > 430f * s ? 3 : 2;
            // Example: 450 wide at s=1 gives three columns of (450 − 16) / 3 ≈ 144.7, with an
            // 8-unit gap between them.
            float cw = (content.width - pad * (cols - 1)) / cols;
            float ch = 58f * s;
            var all = new List<MenuTheme>(MenuThemes.All);
            // cur decides which card is tinted and labelled in the stronger style.
            MenuThemeId cur = MenuThemes.Parse(_rt.Config.Theme.Value, MenuThemeId.Graphite);
            for (int i = 0; i < all.Count; i++)
            {
                var th = all[i];
                // Cards fill left to right, then wrap. For example, i=4 with 3 columns lands in
                // column 1, row 1.
                int cx = i % cols;
                int cy = i / cols;
                Rect card = new Rect(content.x + cx * (cw + pad), y + cy * (ch + pad), cw, ch);
                bool on = th.Id == cur;
                // The selected card is tinted toward that theme's own accent, not the active one.
                GUI.DrawTexture(card, MenuKitStyles.Rounded(8, on ? MenuKitStyles.Mix(MenuKitWidgets.Styles.Theme.Card, th.Accent, 0.12f) : MenuKitWidgets.Styles.Theme.Card));
                // Two round swatches preview the theme's Accent and PanelAlt colors.
                GUI.DrawTexture(new Rect(card.x + 10f * s, card.y + 12f * s, 18f * s, 18f * s), MenuKitStyles.Rounded(9, th.Accent));
                GUI.DrawTexture(new Rect(card.x + 34f * s, card.y + 12f * s, 18f * s, 18f * s), MenuKitStyles.Rounded(9, th.PanelAlt));
                GUI.Label(new Rect(card.x + 10f * s, card.y + 34f * s, card.width - 16f * s, 18f * s), MenuKitLoc.T(th.NameKey), on ? MenuKitWidgets.Styles.Label : MenuKitWidgets.Styles.Caption);
                if (th.Glass)
                {
                    GUI.Label(new Rect(card.xMax - 48f * s, card.y + 8f * s, 40f * s, 16f * s), MenuKitLoc.T("menu.glass"), MenuKitWidgets.Styles.Badge);
                }

                // The invisible button over the whole card is drawn last, so a click anywhere on
                // the card selects the theme.
                if (GUI.Button(card, GUIContent.none, GUIStyle.none)) _rt.SetTheme(th.Id);
            }
            // Ceiling division, so a partial last row still counts. For example, 7 themes in 3
            // columns gives 3 rows.
            int rows = (all.Count + cols - 1) / cols;
            y += rows * (ch + pad) + 6f * s;

            // 缩放
            float uiScale = _rt.Config.UiScale.Value;
            // The slider range is 0.75 to 2.0.
            float newScale = MenuKitWidgets.Slider(new Rect(content.x, y, content.width, 30f * s), MenuKitLoc.T("menu.scale"), uiScale, 0.75f, 2.0f);
            // SetScale is called only for changes larger than 0.002, so an unmoved slider does not
            // trigger it every frame.
            if (Mathf.Abs(newScale - uiScale) > 0.002f) _rt.SetScale(newScale);
            y += 38f * s;

            // 语言
            string[] langs = { "中文", "English" };
            // A changed index maps back to "zh" or "en". The order of langs, this mapping and the
            // constructor's mapping must stay aligned.
            if (MenuKitWidgets.Dropdown(new Rect(content.x, y, content.width, 30f * s), "lang", MenuKitLoc.T("menu.language"), langs, ref _langIndex))
                _rt.SetLanguage(_langIndex == 0 ? "zh" : "en");
            y += 46f * s;

            MenuKitWidgets.Section(new Rect(content.x, y, content.width, 22f * s), MenuKitLoc.T("menu.settings.input"), false);
            y += 30f * s;

            // Each hotkey button takes half the width minus a 12*s gap, capped at 260*s.
            float hotW = Mathf.Min(260f * s, (content.width - 12f * s) / 2f);
            if (MenuKitWidgets.Button(new Rect(content.x, y, hotW, 32f * s), MenuKitLoc.T("menu.menuKey") + "：" + _rt.MenuKey, true))
                BeginCapture(false);
            if (MenuKitWidgets.Button(new Rect(content.x + hotW + 12f * s, y, hotW, 32f * s), MenuKitLoc.T("menu.quickKey") + "：" + _rt.QuickKey, true))
                BeginCapture(true);
            y += 38f * s;
            MenuKitWidgets.Caption(new Rect(content.x, y, content.width, 20f * s), MenuKitLoc.T("menu.pressKey"));
            y += 26f * s;

            bool block = _rt.Config.BlockGameInput.Value;
            // The config value is written only when Toggle reports a change.
            if (MenuKitWidgets.Toggle(new Rect(content.x, y, Mathf.Min(320f * s, content.width), 28f * s), MenuKitLoc.T("menu.inputBlock"), ref block))
                _rt.Config.BlockGameInput.Value = block;
            y += 34f * s;

            bool remember = _rt.Config.RememberPage.Value;
            if (MenuKitWidgets.Toggle(new Rect(content.x, y, Mathf.Min(360f * s, content.width), 28f * s), MenuKitLoc.T("menu.rememberPage"), ref remember))
                _rt.Config.RememberPage.Value = remember;
            y += 44f * s;

            MenuKitWidgets.Section(new Rect(content.x, y, content.width, 22f * s), MenuKitLoc.T("menu.settings.window"), false);
            y += 30f * s;
            if (MenuKitWidgets.Button(new Rect(content.x, y, hotW, 32f * s), MenuKitLoc.T("menu.resetWindow"), true, false))
            {
                // A toast confirms the reset right after it.
                _rt.ResetWindowPositions();
                MenuKitWidgets.Toast(MenuKitLoc.T("menu.saved"), 3f);
            }
            y += 42f * s;
            MenuKitWidgets.Caption(new Rect(content.x, y, content.width, 40f * s), MenuKitLoc.T("menu.settings.footer"));
        }

        private void BeginCapture(bool isQuickKey)
        {
            _rt.BeginCapture(code =>
            {
                // KeyCode.None leaves the binding unchanged and shows no toast.
                if (code == KeyCode.None) return;
                // A key is rejected only if it equals the other hotkey's current value. Picking
                // the key a hotkey already has is accepted.
                if (isQuickKey && code == _rt.MenuKey) { MenuKitWidgets.Toast(MenuKitLoc.T("menu.keyConflict"), 3f); return; }
                if (!isQuickKey && code == _rt.QuickKey) { MenuKitWidgets.Toast(MenuKitLoc.T("menu.keyConflict"), 3f); return; }
                // The captured key is written straight to the matching config entry, followed by a
                // toast.
                if (isQuickKey) _rt.Config.QuickKey.Value = code;
                else _rt.Config.MenuKey.Value = code;
                MenuKitWidgets.Toast(MenuKitLoc.T("menu.saved"), 3f);
            });
        }

        public override IEnumerable<MenuSearchEntry> SearchEntries()
        {
            // All five search entries navigate to this page. Their path text groups them under
            // appearance or input.
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.theme"), MenuKitLoc.T("menu.settings") + " / " + MenuKitLoc.T("menu.settings.appearance"), () => _rt.GoTo(this));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.scale"), MenuKitLoc.T("menu.settings") + " / " + MenuKitLoc.T("menu.settings.appearance"), () => _rt.GoTo(this));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.menuKey"), MenuKitLoc.T("menu.settings") + " / " + MenuKitLoc.T("menu.settings.input"), () => _rt.GoTo(this));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.quickKey"), MenuKitLoc.T("menu.settings") + " / " + MenuKitLoc.T("menu.settings.input"), () => _rt.GoTo(this));
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.inputBlock"), MenuKitLoc.T("menu.settings") + " / " + MenuKitLoc.T("menu.settings.input"), () => _rt.GoTo(this));
        }
    }
}
