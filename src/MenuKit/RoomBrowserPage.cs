/*
 * Shows rooms held in RoomStore's static state, read fresh every frame. The page adds total cards,
 * a scan status line and a text filter. Scans are started through
 * RoomScanner.Ensure().BeginScan(), automatically once on the first Draw and afterwards only from
 * the refresh button. Each listed row is a click target that copies the room's name to the system
 * clipboard and confirms with a toast.
 */
using System.Collections.Generic;
using UnityEngine;
using RepoManagerMod.Core;

namespace RepoManagerMod.MenuKit
{
    // 房间浏览：列出当前在线房间。
    internal sealed class RoomBrowserPage : MenuKitPage
    {
        public override string Id => "rooms";
        public override string TitleKey => "menu.rooms";
        public override int NavOrder => 15;
        public override string NavGlyph => "▤";
        public override bool DrawOwnScroll => true;

        private readonly MenuKitRuntime _rt;
        private string _search = "";
        private Vector2 _listScroll;
        /// <summary>
        /// Set on the first Draw whether or not a scan starts, so the automatic attempt happens at
        /// most once per page instance. If it was not in the main menu then, no automatic scan
        /// follows later.
        /// </summary>
        private bool _autoTried;

        public RoomBrowserPage(MenuKitRuntime rt) { _rt = rt; }

        public override void Draw(Rect content)
        {
            // 首次打开时若还没扫过，自动触发一次；之后由「刷新」按钮触发。
            if (!_autoTried)
            {
                _autoTried = true;
                // A scan starts only when there is no data yet, none is running and
                // SemiFunc.IsMainMenu() is true.
                if (!RoomStore.HasData && !RoomStore.Scanning && SemiFunc.IsMainMenu())
                    RoomScanner.Ensure().BeginScan();
            }

            float s = MenuKitWidgets.Scale;
            float y = content.y;
            MenuKitWidgets.PageHeader(new Rect(content.x, y, content.width, 70f * s), MenuKitLoc.T("menu.rooms"), MenuKitLoc.T("menu.rooms.desc"), IsHighlighted);
            y += 82f * s;

            // 统计卡
            float gap = 10f * s;
            // Three cards share the width with two gaps. For example, 400 wide at s=1 gives (400 −
            // 20) / 3 ≈ 126.7 per card.
            float sw = (content.width - gap * 2f) / 3f;
            float sh = 88f * s;
            MenuKitWidgets.StatCard(new Rect(content.x, y, sw, sh), RoomStore.TotalRooms.ToString(), MenuKitLoc.T("menu.rooms.count"), null, true);
            MenuKitWidgets.StatCard(new Rect(content.x + sw + gap, y, sw, sh), RoomStore.JoinableRooms.ToString(), MenuKitLoc.T("menu.rooms.joinable"));
            MenuKitWidgets.StatCard(new Rect(content.x + (sw + gap) * 2f, y, sw, sh), RoomStore.TotalPlayers.ToString(), MenuKitLoc.T("menu.rooms.players"));
            y += sh + 10f * s;

            // 状态行 + 刷新按钮
            string status;
            // Status priority: scanning first; then an error with no data, shown alone; then no
            // data; otherwise the update time and source, with any error appended.
            if (RoomStore.Scanning) status = MenuKitLoc.T("menu.rooms.scanning");
            else if (!string.IsNullOrEmpty(RoomStore.Error) && !RoomStore.HasData) status = RoomStore.Error;
            else if (!RoomStore.HasData) status = MenuKitLoc.T("menu.rooms.empty");
            else
            {
                // "HH" formats the update time on a 24-hour clock.
                status = MenuKitLoc.T("menu.rooms.updated") + " " + RoomStore.UpdatedAt.ToString("HH:mm:ss") +
                         "  ·  " + MenuKitLoc.T("menu.rooms.source") + "：" + RoomStore.Source;
                if (!string.IsNullOrEmpty(RoomStore.Error)) status += "  ·  " + RoomStore.Error;
            }
            var statusStyle = MenuKitWidgets.Styles.Muted;
            // The stronger Label style is used only in the error-without-data case, which is the
            // same condition as the second status branch.
            if (!RoomStore.Scanning && !string.IsNullOrEmpty(RoomStore.Error) && !RoomStore.HasData) statusStyle = MenuKitWidgets.Styles.Label;
            GUI.Label(new Rect(content.x, y, content.width - 112f * s, 26f * s), status, statusStyle);
            // The button's third argument is false while a scan runs. The status text is narrowed
            // by 112*s to leave room for it.
            if (MenuKitWidgets.Button(new Rect(content.xMax - 104f * s, y - 2f * s, 104f * s, 28f * s), MenuKitLoc.T("menu.rooms.refresh"), !RoomStore.Scanning)) RoomScanner.Ensure().BeginScan();
            y += 36f * s;

            _search = MenuKitWidgets.TextField(new Rect(content.x, y, content.width, 30f * s), _search, MenuKitLoc.T("menu.rooms.search"), 80);
            y += 40f * s;

            // A blank filter shows every room. Otherwise a room is kept if its Title or Name
            // contains the text, ignoring case.
            string needle = (_search ?? "").Trim();
            // Rebuilt every frame from RoomStore.Rooms, so new scan results appear without any
            // extra step.
            var shown = new List<RoomEntry>();
            for (int i = 0; i < RoomStore.Rooms.Count; i++)
            {
                var r = RoomStore.Rooms[i];
                if (needle.Length == 0 ||
                    r.Title.IndexOf(needle, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    r.Name.IndexOf(needle, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    shown.Add(r);
            }

            // Shows a different hint depending on whether a filter caused the empty list.
            if (shown.Count == 0)
            {
                MenuKitWidgets.Label(new Rect(content.x, y + 6f * s, content.width, 26f * s), needle.Length > 0 ? MenuKitLoc.T("menu.rooms.noMatch") : MenuKitLoc.T("menu.rooms.emptyHint"), true);
                return;
            }

            float rowH = 52f * s;
            // The list area is never shorter than 80*s.
            Rect body = new Rect(content.x, y, content.width, Mathf.Max(80f * s, content.yMax - y));
            // 使用 MenuKit 内置滚动列表
            _listScroll = MenuKitWidgets.ScrollList(body, _listScroll, shown.Count * rowH + 4f * s, r =>
            {
                for (int i = 0; i < shown.Count; i++)
                {
                    var e = shown[i];
                    Rect row = new Rect(r.x, i * rowH, r.width, rowH - 6f * s);
                    bool hover = MenuKitWidgets.IsHover(row);
                    GUI.DrawTexture(row, MenuKitStyles.Rounded(Mathf.RoundToInt(8f * s), hover ? MenuKitStyles.Mix(MenuKitWidgets.Styles.Theme.Card, MenuKitWidgets.Styles.Theme.Accent, 0.1f) : MenuKitWidgets.Styles.Theme.Card));
                    // 左侧状态色条
                    GUI.DrawTexture(new Rect(row.x, row.y + 10f * s, 3f * s, row.height - 20f * s), MenuKitStyles.Rounded(2, e.Joinable ? MenuKitWidgets.Styles.Theme.Accent : MenuKitWidgets.Styles.Theme.Border));

                    // Titles longer than 22 characters are cut to 22 plus "…".
                    GUI.Label(new Rect(row.x + 14f * s, row.y + 6f * s, row.width - 150f * s, 22f * s), Trim(e.Title, 22), MenuKitWidgets.Styles.Label);
                    // The code line is drawn only when Display is non-empty, but the text it shows
                    // comes from Name.
                    if (!string.IsNullOrEmpty(e.Display))
                        GUI.Label(new Rect(row.x + 14f * s, row.y + 28f * s, row.width - 150f * s, 18f * s), MenuKitLoc.T("menu.rooms.code") + " " + ShortCode(e.Name), MenuKitWidgets.Styles.Caption);
                    // Shows players/max, in the accent badge when the room is joinable. Full rooms
                    // also get a label at the far right.
                    GUI.Label(new Rect(row.xMax - 118f * s, row.y + (row.height - 22f * s) / 2f, 62f * s, 22f * s), e.Players + "/" + e.Max, e.Joinable ? MenuKitWidgets.Styles.BadgeAccent : MenuKitWidgets.Styles.Badge);
                    if (!e.Joinable) GUI.Label(new Rect(row.xMax - 50f * s, row.y, 42f * s, row.height), MenuKitLoc.T("menu.rooms.full"), MenuKitWidgets.Styles.Caption);

                    // 整行可复制房间码，方便朋友加入
                    if (GUI.Button(row, GUIContent.none, GUIStyle.none))
                    {
                        // The full Name is copied, not the 8-character form shown in the row.
                        GUIUtility.systemCopyBuffer = e.Name;
                        MenuKitWidgets.Toast(MenuKitLoc.T("menu.rooms.copied") + "：" + e.Name, 3f);
                    }
                }
            });
        }

        private static string Trim(string text, int max)
        {
            // Null becomes "". Text up to max is returned unchanged. Longer text keeps max
            // characters plus "…", so a 30-character title with max 22 shows 23 characters.
            if (string.IsNullOrEmpty(text) || text.Length <= max) return text ?? "";
            return text.Substring(0, max) + "…";
        }

        // 显示用的房间码：房间名本身就是房间码，直接取前缀即可。
        private static string ShortCode(string name)
        {
            if (string.IsNullOrEmpty(name)) return "—";
            // No ellipsis is added. Names up to 8 characters show whole, and longer ones show only
            // their first 8. Null or empty becomes "—".
            return name.Length <= 8 ? name : name.Substring(0, 8);
        }

        public override IEnumerable<MenuSearchEntry> SearchEntries()
        {
            // One search entry, which navigates to this page.
            yield return new MenuSearchEntry(MenuKitLoc.T("menu.rooms"), MenuKitLoc.T("menu.rooms"), () => _rt.GoTo(this));
        }
    }
}
