/*
 * Holds one search hit: a display title, its location path and the action that navigates there.
 */
using System;

namespace RepoManagerMod.MenuKit {
  /// <summary>A navigable entry returned by global search.</summary>
  public sealed class MenuSearchEntry {
    public string Title;
    public string Path;
    public System.Action Go;

    public MenuSearchEntry(string title, string path, System.Action go) {
      Title = title;
      Path = path;
      Go = go;
    }
  }
}
