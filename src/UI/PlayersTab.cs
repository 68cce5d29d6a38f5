/*
 * Draws the host's player list: a feedback banner, a title, then one card per player whose name
 * contains the shared search text. Each card has a health bar and action buttons that call
 * PlayerManager and pass the (ok, message) result to PanelState.Notify. Every PlayerManager call
 * receives the player's position in the unfiltered GetPlayers list, so the search filter skips
 * rows without shifting indices. Teleport choices appear in a sub-row opened per index. The layout
 * cursor y is passed by ref so each row pushes the next one down.
 */
using System;
using System.Collections.Generic;
using RepoManagerMod.Core;
using RepoManagerMod.Modules;
using UnityEngine;

namespace RepoManagerMod.UI;

internal sealed class PlayersTab
{
    /// <summary>
    /// Open or closed state of each row's teleport sub-row, keyed by list index rather than player
    /// identity, so an open sub-row stays with the position if the list order changes.
    /// </summary>
    private readonly Dictionary<int, bool> _teleportOpen = new();

    public void Draw(PlayerManager players, PanelState state, PluginConfig config, PermissionManager permission, Rect area)
    {
        var allowed = permission.CanUsePanel;
        float y = area.y;

        Widgets.FeedbackBanner(new Rect(area.x, y, area.width, 28), state);
        y += 40;
        Widgets.SectionTitle(new Rect(area.x, y, 200, 28), "玩家人员");
        y += 40;

        // A null manager falls back to an empty list, which leads to the empty-state message
        // below, so DrawRow is only reached with a non-null manager.
        var list = players?.GetPlayers() ?? new List<PlayerSnapshot>();
        var search = state.SearchText?.Trim() ?? "";

        // For an empty list, shows the manager's reason when its status is unsupported, otherwise
        // a waiting message, and draws no rows.
        if (list.Count == 0)
        {
            GUI.Label(new Rect(area.x, y, area.width, 40),
                players != null && !players.Status.Supported
                    ? "玩家列表不可用：" + players.Status.Reason
                    : "暂无玩家（等待玩家加入或进入场景）。",
                Widgets.Label(config.FontSize.Value, Theme.TextDisabled, TextAnchor.MiddleLeft));
            return;
        }

        for (int i = 0; i < list.Count; i++)
        {
            var p = list[i];
            // Case-insensitive substring match; because the search text was trimmed, a blank or
            // whitespace-only search shows everyone.
            if (!string.IsNullOrEmpty(search) && p.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) < 0)
                continue;
            DrawRow(i, p, players, state, allowed, area.x, ref y, area.width);
        }
    }

    private void DrawRow(int index, PlayerSnapshot p, PlayerManager players, PanelState state,
        bool allowed, float x, ref float y, float width)
    {
        // 卡片
        GUI.DrawTexture(new Rect(x, y, width - 16, 44), Theme.RoundedRect(8, Theme.GlassFillAlt));
        // 头像占位
        GUI.DrawTexture(new Rect(x + 10, y + 7, 30, 30), Theme.RoundedRect(15, Theme.ToggleOff));
        var nameColor = p.IsDead ? Theme.TextDisabled : Theme.TextPrimary;
        var host = p.IsHost ? " ★" : "";
        var dead = p.IsDead ? "（死亡）" : "";
        GUI.Label(new Rect(x + 52, y + 4, 220, 18),
            $"<b>{p.Name}</b>{host} <color=#5E7382>{dead}</color>",
            Widgets.Label(15, nameColor, TextAnchor.MiddleLeft));

        // 血量条 + 数值
        Widgets.HealthBar(new Rect(x + 52, y + 24, 220, 10), p.HealthRatio, p.IsDead);
        GUI.Label(new Rect(x + 280, y + 18, 80, 18), $"{p.Health}/{p.MaxHealth}",
            Widgets.Label(13, Theme.TextSecondary, TextAnchor.MiddleLeft));

        // 操作按钮
        float bx = x + width - 16 - 84 * 4;
        var b = new Rect(bx, y + 8, 78, 28);
        // Heal is enabled only for living players and revive only for dead ones; teleport and kill
        // depend on permission alone.
        if (Widgets.ActionButton(b, "治疗", allowed && !p.IsDead))
            Tell(players.Heal(index), state);
        b.x += 84;
        if (Widgets.ActionButton(b, "复活", allowed && p.IsDead))
            Tell(players.Revive(index), state);
        b.x += 84;
        if (Widgets.ActionButton(b, "传送", allowed))
            _teleportOpen[index] = !_teleportOpen.GetValueOrDefault(index);
        b.x += 84;
        if (Widgets.ActionButton(b, "击杀", allowed, danger: true))
            Tell(players.Kill(index), state);

        // The card is 44 tall, so this step leaves an 8-pixel gap before the next row.
        y += 52;

        if (_teleportOpen.GetValueOrDefault(index))
        {
            var t = new Rect(x + 52, y, width - 80, 34);
            string[] opts = { "我 → 他", "他 → 我", "送卡车", "送撤离点" };
            for (int i = 0; i < opts.Length; i++)
            {
                // Buttons sit 130 pixels apart; i picks the switch arm, with index 3 reaching the
                // default arm.
                if (Widgets.ActionButton(new Rect(t.x + i * 130, t.y, 122, 28), opts[i], allowed))
                {
                    (bool ok, string res) = i switch
                    {
                        0 => players.TeleportLocalToTarget(index),
                        1 => players.TeleportTargetToLocal(index),
                        2 => players.SendToTruck(index),
                        _ => players.SendToExtraction(index)
                    };
                    Tell((ok, res), state);
                    // Closes the sub-row after one action; y still advances this frame because the
                    // open check already passed.
                    _teleportOpen[index] = false;
                }
            }
            y += 42;
        }
    }

    /// <summary>
    /// Reorders the manager's (ok, message) tuple into Notify's message-first arguments.
    /// </summary>
    private static void Tell((bool ok, string msg) r, PanelState state) => state.Notify(r.msg, r.ok);
}
