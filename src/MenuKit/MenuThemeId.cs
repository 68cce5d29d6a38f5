/*
 * Names the menu's colour themes. The values run from 0 without gaps, because CycleTheme steps
 * through them by index and the style cache keys on them.
 */
namespace RepoManagerMod.MenuKit
{
    public enum MenuThemeId
    {
        Graphite,
        Light,
        HighContrast,
        Ocean,
        Amber,
        Violet,
        Sakura,
        Gold,
        Aurora,
        Crystal
    }
}
