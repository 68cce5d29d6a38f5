/*
 * Shared rendering for the item and enemy spawn tabs. SpawnCatalogView.Render draws a search box,
 * an optional enemy countdown, a clickable entry list and an options box for quantity, target
 * player and drop position, then calls SpawnManager.Spawn with those values. All choices live in
 * PanelState, so they persist across frames and tab switches. Items and enemies keep separate
 * search text but share the selected id, quantity, target and position. SpawnItemsTab merges
 * items, valuables and decors into one list gated by the item category status.
 */
using System;
using System.Collections.Generic;
using RepoManagerMod.Core;
using RepoManagerMod.Modules;
using UnityEngine;

namespace RepoManagerMod.UI;

/// <summary>生成类 Tab 共用的「物品/敌人」渲染：搜索 + 可选列表 + 数量/目标/落点/生成按钮。</summary>
internal static class SpawnCatalogView
{
    // 落点显示顺序与 SpawnPosition 对齐。
    private static readonly string[] PositionLabels = { "本地玩家", "目标玩家", "随机位置", "卡车", "撤离点" };

    public static void Render(SpawnManager spawn, List<PlayerSnapshot> players,
        List<SpawnEntry> entries, FeatureStatus status, bool isEnemy,
        PanelState state, PluginConfig config, PermissionManager permission, Rect area)
    {
        var allowed = permission.CanUsePanel;
        float y = area.y;

        Widgets.FeedbackBanner(new Rect(area.x, y, area.width, 28), state);
        y += 40;

        // 搜索（物品/敌人各自独立的搜索词）
        string search = isEnemy ? state.EnemySearch : state.ItemSearch;
        // The edited text is written back to whichever search field was read, keeping the two
        // tabs' searches independent.
        search = Widgets.SearchBox(new Rect(area.x, y, area.width - 20, 30), search,
            isEnemy ? "搜索敌人…" : "搜索物品 / 贵重品…");
        if (isEnemy) state.EnemySearch = search; else state.ItemSearch = search;
        y += 44;

        // An unsupported category stops after the banner and search box, so neither the list nor
        // the options box is drawn.
        if (!status.Supported)
        {
            GUI.Label(new Rect(area.x, y, area.width, 60), "该类目不可用：" + status.Reason,
                Widgets.Label(14, Theme.TextDisabled, TextAnchor.MiddleLeft));
            return;
        }

        // 生成倒计时（仅敌人行为）
        if (isEnemy && spawn.IsCounting)
        {
            // The countdown banner appears only on the enemy tab while the manager reports a count
            // in progress, and pushes the list down by 46 pixels.
            var cb = new Rect(area.x, y, area.width - 16, 34);
            GUI.DrawTexture(cb, Theme.RoundedRect(8, Theme.AccentSoft));
            GUI.Label(cb, $"敌人生成倒计时：{spawn.CountdownLeft:0.0}s（排队 {spawn.PendingCount}）",
                Widgets.Label(15, Theme.Accent, TextAnchor.MiddleCenter));
            y += 46;
        }

        // 列表
        SpawnEntry? selected = null;
        foreach (var e in entries)
        {
            if (!string.IsNullOrEmpty(search) &&
                e.DisplayName.IndexOf(search, StringComparison.OrdinalIgnoreCase) < 0)
                continue;

            // Selection is by Id equality with the state, so it survives filtering and redraws.
            bool isSel = state.SelectedSpawnId == e.Id;
            var row = new Rect(area.x, y, area.width - 16, 34);
            var col = isSel ? Theme.AccentSoft : Theme.GlassFillAlt;
            GUI.DrawTexture(row, Theme.RoundedRect(8, col));
            // An empty, full-row button is drawn before the label so that a click anywhere on the
            // card counts.
            bool pressed = GUI.Button(row, "");
            GUI.Label(new Rect(row.x + 12, row.y, row.width - 24, row.height), e.DisplayName,
                Widgets.Label(14, e.Supported ? Theme.TextPrimary : Theme.TextSecondary, TextAnchor.MiddleLeft));
            // Unsupported entries are listed in grey but cannot be selected by clicking.
            if (pressed && e.Supported) { state.SelectedSpawnId = e.Id; selected = e; }
            // A selected entry that is visible becomes the target even on frames without a click.
            if (isSel) selected = e;
            y += 40;
        }

        // When the selection is hidden by the search, it is looked up by SelectedSpawnId in the
        // full, unfiltered entries. Because the id is shared, an id chosen on the other tab is
        // looked up in this tab's entries.
        if (selected == null) ListExt.TryFind(entries, state.SelectedSpawnId, out selected);

        // 选项区
        y += 8;
        GUI.DrawTexture(new Rect(area.x, y, area.width - 16, 150), Theme.RoundedRect(8, Theme.GlassFillAlt));
        float oy = y + 12;

        GUI.Label(new Rect(area.x + 12, oy, 90, 24), "数量", Widgets.Label(14, Theme.TextSecondary, TextAnchor.MiddleLeft));
        // Quantity is held between 1 and 20 and written back every frame; the change flag is
        // ignored.
        state.SpawnQuantity = Widgets.SliderRow(new Rect(area.x + 110, oy, 200, 24), "", state.SpawnQuantity, 1, 20, out _);
        GUI.Label(new Rect(area.x + 320, oy, 40, 24), state.SpawnQuantity.ToString(),
            Widgets.Label(14, Theme.TextPrimary, TextAnchor.MiddleLeft));
        oy += 36;

        GUI.Label(new Rect(area.x + 12, oy, 90, 24), "目标玩家", Widgets.Label(14, Theme.TextSecondary, TextAnchor.MiddleLeft));
        var tgtOpts = new List<string> { "本地玩家" };
        for (int i = 0; i < (players?.Count ?? 0); i++) tgtOpts.Add(players![i].Name);
        // SpawnTargetIndex uses −1 for the local player while grid cell 0 is the local player,
        // e.g. index 1 shows as cell 2, the second listed player.
        int tgtSel = state.SpawnTargetIndex + 1;
        // Columns are capped at 4, so more than three players wrap to further rows.
        tgtSel = GUI.SelectionGrid(new Rect(area.x + 110, oy, 300, 24), tgtSel, tgtOpts.ToArray(), tgtOpts.Count > 4 ? 4 : tgtOpts.Count,
            Widgets.Label(13, Theme.TextSecondary, TextAnchor.MiddleLeft));
        // Converts the grid cell back, so choosing cell 0 stores −1.
        state.SpawnTargetIndex = tgtSel - 1;
        oy += 36;

        GUI.Label(new Rect(area.x + 12, oy, 90, 24), "落点", Widgets.Label(14, Theme.TextSecondary, TextAnchor.MiddleLeft));
        // The stored index is later cast to SpawnPosition, so PositionLabels order must match that
        // enum.
        state.SpawnPositionIndex = GUI.SelectionGrid(new Rect(area.x + 110, oy, 320, 24),
            state.SpawnPositionIndex, PositionLabels, PositionLabels.Length,
            Widgets.Label(13, Theme.TextSecondary, TextAnchor.MiddleLeft));
        oy += 42;

        // Enabled only with permission and a selected entry that is supported.
        if (Widgets.ActionButton(new Rect(area.x + 12, oy, 160, 32), isEnemy ? "生成敌人" : "生成", allowed && selected != null && selected.Supported, primary: true))
        {
            var pos = (SpawnPosition)state.SpawnPositionIndex;
            var r = spawn.Spawn(selected!, state.SpawnQuantity, state.SpawnTargetIndex, pos);
            state.Notify(r.msg, r.ok);
        }
        if (selected == null)
            GUI.Label(new Rect(area.x + 190, oy, 300, 32), "请先从上方选择一个条目。",
                Widgets.Label(13, Theme.TextDisabled, TextAnchor.MiddleLeft));
    }
}

internal sealed class SpawnItemsTab
{
    public void Draw(SpawnManager spawn, PlayerManager players, PanelState state, PluginConfig config, PermissionManager permission, Rect area)
    {
        // 物品 Tab 把物品 + 贵重品 + 装饰 合并展示
        var entries = new List<SpawnEntry>();
        // Entries are listed in this order: items, then valuables, then decors.
        entries.AddRange(spawn.GetItems());
        entries.AddRange(spawn.GetValuables());
        entries.AddRange(spawn.GetDecors());

        var playerList = players?.GetPlayers() ?? new List<PlayerSnapshot>();
        // Only the item category status gates the merged list, including its valuables and decors.
        var status = spawn.Status(SpawnKind.Item);
        SpawnCatalogView.Render(spawn, playerList, entries, status, isEnemy: false, state, config, permission, area);
    }
}
