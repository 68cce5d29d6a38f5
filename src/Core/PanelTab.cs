/*
 * The panel's tabs, in the order the navigation lists them.
 */
namespace RepoManagerMod.Core
{
    /// <summary>面板标签页。</summary>
    public enum PanelTab
    {
        Players,
        SpawnItems,
        SpawnEnemies,
        World,
        Cheats,
        LateJoin,
        Settings
    }
}
