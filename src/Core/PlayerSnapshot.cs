/*
 * Plain per-player data copy filled by a scan and read by the panel.
 */
using UnityEngine;

namespace RepoManagerMod.Core
{
    /// <summary>
    /// 玩家状态快照 —— 每次扫描时刷新一份，之后全程只读这一份。
    /// 面板逻辑不再直接碰游戏对象，半途游戏版本变化也只影响扫描，不影响 UI 逻辑。
    /// </summary>
    public sealed class PlayerSnapshot
    {
        public string Name = "?";
        public int Id;
        public int Health;
        public int MaxHealth = 100;
        public bool IsHost;
        public bool IsDead;
        public bool IsLocal;

        /// <summary>对应的原始反射对象（PlayerAvatar）。旧快照可能指向已销毁对象，操作前要再探测一次。</summary>
        public object Raw;

        /// <summary>
        /// Clamped to 0..1, and 0 when MaxHealth is zero or below: Health 30 of 100 gives 0.3, and
        /// 150 of 100 gives 1.
        /// </summary>
        public float HealthRatio => MaxHealth > 0 ? Mathf.Clamp01((float)Health / MaxHealth) : 0f;
    }
}
