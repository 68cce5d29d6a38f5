/*
 * Defines the base type that every menu page derives from. A page draws only inside the content
 * rectangle it is given and keeps its own scroll position, collapsed flag and highlight deadline
 * as public fields. Virtual members control its navigation entry, its scrolling, its lifecycle and
 * per-frame callbacks, how it handles Esc, and the entries it offers to global search. Each member
 * has a default, so a page only needs to supply Id, TitleKey and Draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// 菜单页基类。页面是纯 IMGUI 绘制对象，只在内容区绘制；框架管侧边栏/顶栏/状态栏。
    /// </summary>
    public abstract class MenuKitPage
    {
        /// <summary>
        /// These are plain public fields on the page instance, so their values last for as long as
        /// the page object does.
        /// </summary>
        public Vector2 Scroll;
        public bool Collapsed;

        public abstract string Id { get; }
        public abstract string TitleKey { get; }

        /// <summary>面包屑贡献的上级链文案 key。</summary>
        public virtual string PathKey => TitleKey;

        public virtual bool InNav => true;

        /// <summary>侧边栏导航里的排序权重，越小越靠前。</summary>
        public virtual int NavOrder => 100;

        /// <summary>侧边栏小字别名，不依赖 emoji 字体。</summary>
        public virtual string NavGlyph => "•";

        public virtual string NavId => Id;

        /// <summary>
        /// true = 页面自己管滚动；false = 内容区框架统一套 ScrollView（默认）。
        /// </summary>
        public virtual bool DrawOwnScroll => false;

        /// <summary>页面高亮的截止时间（realtimeSinceStartup）。</summary>
        public float HighlightUntil;

        /// <summary>
        /// The 0.001 margin makes the highlight end just before the deadline. HighlightUntil starts
        /// at 0, so a new page is never highlighted. Setting it to the current time plus 2 keeps
        /// the page highlighted for about two seconds.
        /// </summary>
        protected bool IsHighlighted => Time.realtimeSinceStartup < HighlightUntil - 0.001f;

        /// <summary>在内容区绘制页面。</summary>
        public abstract void Draw(Rect content);

        /// <summary>每次进入页面时调用。</summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>每次离开页面时调用。</summary>
        public virtual void OnExit()
        {
        }

        /// <summary>页面显示时调用。</summary>
        public virtual void OnShow()
        {
        }

        /// <summary>页面隐藏时调用。</summary>
        public virtual void OnHide()
        {
        }

        /// <summary>每帧推进定时任务，无状态页面可忽略。</summary>
        public virtual void Update(float dt)
        {
        }

        /// <summary>Esc 返回时先问页面是否要自己吃掉（默认不吃）。</summary>
        public virtual bool OnBack()
        {
            // Returning false lets the caller go on with its own back navigation. An override
            // returns true when it has handled Esc itself, for example by closing something inside
            // the page.
            return false;
        }

        /// <summary>全局搜索：本页贡献的可跳转项。</summary>
        public virtual IEnumerable<MenuSearchEntry> SearchEntries()
        {
            // The default gives one entry that opens the page through the live runtime.
            // Both texts are looked up at the moment of enumeration, so they follow the current
            // language. When PathKey is not overridden, the title and the path show the same text.
            yield return new MenuSearchEntry(MenuKitLoc.T(TitleKey), MenuKitLoc.T(PathKey), () => MenuKitRuntime.Instance?.GoTo(this));
        }
    }
}
