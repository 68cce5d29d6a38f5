/*
 * Draws the local cheat toggles as a two-column grid below the feedback banner. Each toggle's
 * state comes from CheatManager, and a click goes back through CheatManager.Set, whose result text
 * becomes a panel notification.
 */
using RepoManagerMod.Core;
using RepoManagerMod.Modules;
using UnityEngine;

namespace RepoManagerMod.UI;

/// <summary>「作弊开关」标签的绘制。</summary>
internal sealed class CheatsTab
{
    public void Draw(CheatManager cheats, PanelState state, PluginConfig config,
        PermissionManager permission, Rect area)
    {
        var allowedLocal = permission.CanUsePanel;
        var cursor = area.y;

        Widgets.FeedbackBanner(new Rect(area.x, cursor, area.width, 28f), state);
        cursor += 40f;

        Widgets.SectionTitle(new Rect(area.x, cursor, 240f, 26f), "本地作弊开关");
        cursor += 38f;

        var statuses = cheats.GetToggles();
        var rowW = (area.width - 16f) / 2f;
        for (var i = 0; i < statuses.Count; i++)
        {
            var d = statuses[i];
            var col = i % 2;
            var row = i / 2;
            // Index i goes to column i % 2 and row i / 2, so with five toggles the fifth lands in
            // column 0, row 2, 80 px below the grid top. Each cell is 12 px narrower than its
            // column to leave a gutter.
            var r = new Rect(area.x + col * rowW, cursor + row * 40f, rowW - 12f, 34f);

            // 不支持的项仍然显示，只是不可点，并用原因替代说明。
            var usable = allowedLocal && d.Status.Supported;
            Widgets.Toggle(r, d.Label,
                d.Status.Supported ? d.Description : d.Status.Reason,
                d.On, usable, out var clicked);
            if (clicked)
            {
                var (ok, text) = cheats.Set(d.Key, !d.On);
                state.Notify($"{d.Label}：{text}", ok);
            }
        }
    }
}
