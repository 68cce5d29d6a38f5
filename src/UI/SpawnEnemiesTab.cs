/*
 * Feeds the enemy catalog, the player list (empty when the manager is null) and the enemy category
 * status into the shared spawn view. isEnemy switches on the enemy search text, countdown banner
 * and enemy button label.
 */
using System.Collections.Generic;
using RepoManagerMod.Core;
using RepoManagerMod.Modules;
using UnityEngine;

namespace RepoManagerMod.UI;

internal sealed class SpawnEnemiesTab
{
    public void Draw(SpawnManager spawn, PlayerManager players, PanelState state, PluginConfig config, PermissionManager permission, Rect area)
    {
        var entries = spawn.GetEnemies();
        var playerList = players?.GetPlayers() ?? new List<PlayerSnapshot>();
        var status = spawn.Status(SpawnKind.Enemy);
        SpawnCatalogView.Render(spawn, playerList, entries, status, isEnemy: true, state, config, permission, area);
    }
}
