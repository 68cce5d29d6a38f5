/*
 * Keeps an ordered stack of pages plus a registry by id, and runs each page's lifecycle hooks as
 * pages are pushed, popped or replaced. The page being covered or removed is hidden, and also
 * exited when removed, before the stack changes; the newly visible page is entered and shown
 * after. Every hook runs guarded, so a throwing page is logged and navigation continues, and
 * Changed fires after each single step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepoManagerMod.Core;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// Hierarchical navigation stack. Main menu is the root; each push backs into the previous page.
    /// Breadcrumb path derives from the stack (Back, multi-level hierarchy).
    /// </summary>
    public sealed class MenuPageStack
    {
        /// <summary>
        /// Index 0 is the root and the last element is the visible page.
        /// </summary>
        private readonly List<MenuKitPage> _pages = new List<MenuKitPage>();
        private readonly Dictionary<string, MenuKitPage> _registry = new Dictionary<string, MenuKitPage>();

        public event Action Changed;

        public IReadOnlyList<MenuKitPage> Pages { get { return _pages; } }
        public MenuKitPage Top { get { return _pages.Count > 0 ? _pages[_pages.Count - 1] : null; } }
        public int Count { get { return _pages.Count; } }

        /// <summary>All registered pages (root tabs + hidden), for global search.</summary>
        public IEnumerable<MenuKitPage> All { get { return _registry.Values; } }

        public void Register(MenuKitPage page)
        {
            if (page == null || string.IsNullOrEmpty(page.Id)) return;
            // A later page with the same id replaces the earlier one; null pages and empty ids are
            // ignored.
            _registry[page.Id] = page;
        }

        public MenuKitPage Find(string id)
        {
            MenuKitPage p;
            return string.IsNullOrEmpty(id) || !_registry.TryGetValue(id, out p) ? null : p;
        }

        public void Push(MenuKitPage page)
        {
            if (page == null) return;
            // every lifecycle step is guarded: one page must never wedge navigation
            var cur = Top;
            if (cur != null) Safe(cur.OnHide);
            _pages.Add(page);
            Safe(page.OnEnter);
            Safe(page.OnShow);
            if (Changed != null) Changed();
        }

        public MenuKitPage Pop()
        {
            if (_pages.Count == 0) return null;
            var p = _pages[_pages.Count - 1];
            Safe(p.OnHide);
            Safe(p.OnExit);
            _pages.RemoveAt(_pages.Count - 1);
            // The page underneath gets OnShow but not OnEnter, since it never left the stack.
            if (Top != null) Safe(Top.OnShow);
            if (Changed != null) Changed();
            return p;
        }

        public void Replace(MenuKitPage page)
        {
            // A null page is ignored, as Push ignores it. On an empty stack this is a plain Push.
            // Otherwise the page below is never shown, so swapping one page for another doesn't
            // briefly reveal it.
            if (page == null) return;
            if (_pages.Count == 0) { Push(page); return; }
            var prev = _pages[_pages.Count - 1];
            Safe(prev.OnHide);
            Safe(prev.OnExit);
            _pages[_pages.Count - 1] = page;
            Safe(page.OnEnter);
            Safe(page.OnShow);
            if (Changed != null) Changed();
        }

        private static void Safe(Action action)
        {
            try { if (action != null) action(); } catch (Exception e) { Log.Warn("[MenuKit] page lifecycle: " + e.Message); }
        }

        public void PopToRoot()
        {
            while (_pages.Count > 1) Pop();
        }

        /// <summary>
        /// Pops one page at a time, so every page gets OnHide and OnExit and Changed fires once per
        /// page.
        /// </summary>
        public void Clear()
        {
            while (_pages.Count > 0) Pop();
        }

        /// <summary>Global hierarchy path for section descriptions.</summary>
        public string Breadcrumb()
        {
            if (_pages.Count == 0) return "";
            var sb = new StringBuilder();
            for (int i = 0; i < _pages.Count; i++)
            {
                if (i > 0) sb.Append("  /  ");
                // Localized titles are joined root first with spaced slashes; three pages give "A
                // /  B  /  C".
                sb.Append(MenuKitLoc.T(_pages[i].TitleKey));
            }
            return sb.ToString();
        }
    }
}
