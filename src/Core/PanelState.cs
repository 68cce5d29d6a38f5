/*
 * Holds the panel's UI state between frames: open flag, active tab, text and number input buffers,
 * per-tab scroll positions, and a timed feedback message. Scroll positions and number buffers are
 * created on first read, so callers never hit a missing key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RepoManagerMod.Core
{
    /// <summary>面板 UI 状态：输入框内容、当前 Tab、搜索词、滚动位置等</summary>
    internal sealed class PanelState
    {
        public bool IsOpen { get; set; }
        public PanelTab ActiveTab { get; set; }

        // 各 Tab 的搜索/输入缓冲
        public string SearchText { get; set; } = string.Empty;
        public int SelectedPlayerIndex { get; set; } = -1;

        // 生成相关
        public int SpawnQuantity { get; set; } = 1;
        public int SpawnTargetIndex { get; set; } = -1; // -1 = 自己
        public string ItemSearch { get; set; } = string.Empty;
        public string EnemySearch { get; set; } = string.Empty;
        // 已选中的「自定义生成 ID」；空串 = 没选中
        public string SelectedSpawnId { get; set; } = "";

        // 变量区输入缓存
        public string MoneyInput { get; set; } = "0";
        public int MoneySlider { get; set; }
        public string LevelIndexInput { get; set; } = "0";
        public string ShopIndexInput { get; set; } = "0";
        public string ArenaIndexInput { get; set; } = "0";
        public string LayerInput { get; set; } = "0";

        // 出生点
        public int SpawnPositionIndex { get; set; }

        // 滚动位置（每个 Tab 各自记）
        private readonly Dictionary<PanelTab, Vector2> _scroll = new Dictionary<PanelTab, Vector2>();

        public Vector2 Scroll(PanelTab tab)
        {
            // The first read for a tab stores and returns zero, so later SetScroll calls update an
            // existing entry.
            if (!_scroll.TryGetValue(tab, out var v)) _scroll[tab] = Vector2.zero;
            return _scroll[tab];
        }
        public void SetScroll(PanelTab tab, Vector2 v) => _scroll[tab] = v;

        public string FeedbackMessage { get; set; } = "";
        public bool FeedbackOk { get; set; } = true;
        public float FeedbackUntil { get; set; }

        /// <summary>
        /// Returns the stored text when present; otherwise stores and returns fallback. A later
        /// call with a different fallback still gets the first stored text. A stored null is
        /// replaced by the fallback.
        /// </summary>
        public string NumBuffer(string key, string fallback)
        {
            if (!_numBuffers.TryGetValue(key, out var v) || v == null)
            {
                _numBuffers[key] = fallback;
                return fallback;
            }
            return v;
        }
        public void SetNumBuffer(string key, string value) => _numBuffers[key] = value;

        private readonly Dictionary<string, string> _numBuffers = new Dictionary<string, string>();

        public bool TextFieldFocused { get; set; }

        public bool FreeShopOn { get; set; }

        /// <summary>
        /// The message stays visible for 4 seconds of real time: a call at 100.0 sets FeedbackUntil
        /// to 104.0, unaffected by the game's time scale.
        /// </summary>
        public void Notify(string message, bool ok = true)
        {
            FeedbackMessage = message;
            FeedbackOk = ok;
            FeedbackUntil = Time.realtimeSinceStartup + 4f;
        }

        /// <summary>
        /// Logs only when the tab actually changes, so repeated clicks on the current tab do
        /// nothing.
        /// </summary>
        public void SwitchTo(PanelTab tab)
        {
            if (ActiveTab != tab)
            {
                ActiveTab = tab;
                Log.Debug($"[面板] 切换到 Tab={tab}");
            }
        }
    }
}
