/*
 * The value type of one mirrored late-join option, which picks the widget that edits it.
 */
namespace RepoManagerMod.Core
{
    /// <summary>中途加入模组配置项的值类型。</summary>
    public enum LateJoinOptionKind
    {
        Bool,
        Int,
        Float,
        String,
        Enum
    }
}
