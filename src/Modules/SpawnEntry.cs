/*
 * One spawnable catalog entry, its category, and the drop positions a spawn can use. The spawn tab
 * casts a selected index to SpawnPosition, so that enum keeps the order of the tab's labels.
 */
namespace RepoManagerMod.Modules
{
    /// <summary>生成类别。</summary>
    public enum SpawnKind
    {
        Item,
        Valuable,
        Enemy,
        Decor
    }

    /// <summary>生成落点（顺序与生成页的落点标签一致）。</summary>
    public enum SpawnPosition
    {
        LocalPlayer,
        TargetPlayer,
        Random,
        Truck,
        Extraction
    }

    /// <summary>生成目录里的一个条目。Id 即反射读到的名称。</summary>
    public sealed class SpawnEntry
    {
        public string Id = "";
        public string DisplayName = "";
        public SpawnKind Kind;
        public string Description = "";
        public bool Supported = true;
    }
}
