/*
 * The kind of a HUD notice, which picks its colour strip.
 */
namespace RepoManagerMod.Modules
{
    /// <summary>HUD 公告类别。</summary>
    public enum HudNoticeKind
    {
        Info,
        Success,
        Warn
    }
}
