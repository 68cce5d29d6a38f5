/*
 * Draws the overlay's controls with immediate-mode GUI calls, and all of them share a few static
 * fields. These are the style set, the Scale factor that multiplies every layout constant, and the
 * view rect and scroll offset that turn local page positions into screen positions for hover tests
 * and popups. The host assigns Styles, sets Scale and calls SetView each frame, then lets pages
 * draw their controls and then draws the popup overlays, which read state that earlier calls left
 * behind. A dropdown choice travels through static fields: the overlay records the clicked row,
 * and the next Dropdown call with the same id applies it. Modal and toast state is also held here,
 * so there is at most one confirm dialog and four notifications at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RepoManagerMod.Core;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// IMGUI drawing primitives shared by all pages. Every widget takes a rect in
    /// the virtual (menu-space) coordinate system and draws there; the content view
    /// uses GUI.BeginGroup/BeginScrollView so local rects work directly.
    /// </summary>
    public static class MenuKitWidgets
    {
        /// <summary>
        /// Must be assigned before any widget draws, because every drawing method except PanelBg
        /// reads Styles without a null check.
        /// </summary>
        public static MenuKitStyles Styles;

        /// <summary>Screen rect of the visible content area and its scroll offset; set by the host each frame before pages draw.</summary>
        public static Rect ViewRect;
        public static Vector2 ViewScroll;

        /// <summary>
        /// Stores the view that the local-to-screen conversion uses; ScrollList swaps it
        /// temporarily for nested lists and puts it back afterwards.
        /// </summary>
        public static void SetView(Rect view, Vector2 scroll)
        {
            ViewRect = view;
            ViewScroll = scroll;
        }

        /// <summary>Convert a local (page content) position to absolute screen coordinates, accounting for the scroll view.</summary>
        public static Vector2 ToScreen(Vector2 local)
        {
            // Adds the view origin and subtracts the scroll offset. Example: a view at (100, 40)
            // with scroll (0, 50) maps local (20, 80) to screen (120, 70).
            return new Vector2(ViewRect.x + local.x - ViewScroll.x, ViewRect.y + local.y - ViewScroll.y);
        }

        /// <summary>True if the pointer is over the local rect once it is converted to screen coordinates.</summary>
        public static bool IsHover(Rect local)
        {
            // Only the top-left corner is converted and the size is kept, since scrolling only
            // translates; the test uses the current event's mouse position.
            var sp = ToScreen(local.position);
            var screen = new Rect(sp.x, sp.y, local.width, local.height);
            return screen.Contains(Event.current.mousePosition);
        }

        /// <summary>A modal dialog is open (used by the host to block background scroll/keys).</summary>
        public static bool IsModalOpen { get { return _modalOpen; } }

        /// <summary>Keyboard focus is inside a text field right now.</summary>
        public static bool IsTextFocus { get { return GUIUtility.keyboardControl != 0; } }

        // ---------------------------------------------------------------
        // Toasts — bottom-center notification queue
        // ---------------------------------------------------------------

        private sealed class ToastItem { public string Text; public float Until; }
        /// <summary>
        /// Held oldest first; Toast removes index 0 once a fifth entry arrives, so at most four are
        /// kept.
        /// </summary>
        private static readonly List<ToastItem> Toasts = new List<ToastItem>();

        public static void Toast(string text, float seconds = 3f)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Expiry uses realtimeSinceStartup, which is unaffected by the game's time scale, so
            // toasts still time out while time is stopped.
            Toasts.Add(new ToastItem { Text = text, Until = Time.realtimeSinceStartup + seconds });
            if (Toasts.Count > 4) Toasts.RemoveAt(0);
        }

        public static void DrawToasts(float width)
        {
            float now = Time.realtimeSinceStartup;
            // Expired entries are only pruned while drawing, so a toast lasts until the first draw
            // after its time runs out.
            Toasts.RemoveAll(t => t.Until < now);
            float y = 16f;
            foreach (var t in Toasts)
            {
                // Stacks downward from 16 px below the top of the screen, centred horizontally. At
                // Scale 1 the toasts sit at y 16, 54, 92 and 130, each 32 tall with a 6 px gap.
                var r = new Rect((Screen.width - width) / 2f, y, width, 32f * Scale);
                PanelBg(r, 8, Styles.Theme.PanelAlt);
                GUI.DrawTexture(new Rect(r.x, r.y, 3f * Scale, r.height), MenuKitStyles.Rounded(2, Styles.Theme.Accent));
                GUI.Label(new Rect(r.x + 14f * Scale, r.y, r.width - 24f * Scale, r.height), t.Text, Styles.Label);
                y += 38f * Scale;
            }
        }

        // ---------------------------------------------------------------
        // Modal — centered confirm panel, dimmed backdrop drawn at depth -2
        // (below the dropdown popup at -3, so an open popup can still sit
        // over the modal body)
        // ---------------------------------------------------------------

        private static bool _modalOpen;
        /// <summary>
        /// Only one dialog exists: ShowModal overwrites the title, text and callback, so a second
        /// call before the first closes replaces the first dialog.
        /// </summary>
        private static string _modalTitle;
        private static string _modalText;
        private static Action _modalAccept;

        /// <summary>Open a centered confirm dialog; <paramref name="accept"/> runs when the user confirms.</summary>
        public static void ShowModal(string title, string text, Action accept)
        {
            _modalTitle = title;
            _modalText = text;
            _modalAccept = accept;
            _modalOpen = true;
        }

        public static void CloseModal() { _modalOpen = false; }

        public static void DrawModal()
        {
            // Returns at once while closed, so the host can call this every frame.
            if (!_modalOpen) return;
#pragma warning disable CS0618
            GUI.depth = -2;
            // A full-screen translucent black texture dims everything behind the dialog.
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), MenuKitStyles.Rounded(2, new Color(0f, 0f, 0f, 0.55f)));
            // Width is 430 scaled, capped to leave 20 px on each side of narrow screens. Height is
            // fixed at 176 scaled, with a 56-unit rect for the body text.
            float w = Mathf.Min(430f * Scale, Screen.width - 40f), h = 176f * Scale;
            var r = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
            PanelBg(r, 12, Styles.Theme.PanelAlt);
            GUI.DrawTexture(new Rect(r.x + 18f * Scale, r.y + 14f * Scale, 3f * Scale, 24f * Scale), MenuKitStyles.Rounded(2, Styles.Theme.Accent));
            GUI.Label(new Rect(r.x + 26f * Scale, r.y + 12f * Scale, r.width - 44f * Scale, 30f * Scale), _modalTitle ?? "", Styles.Title);
            GUI.Label(new Rect(r.x + 22f * Scale, r.y + 52f * Scale, r.width - 44f * Scale, 56f * Scale), _modalText ?? "", Styles.Label);

            // Both buttons are anchored to the bottom-right corner. At Scale 1, Cancel spans from
            // 196 to 112 px left of the right edge and Confirm from 102 to 18, both starting 48
            // above the bottom.
            if (GUI.Button(new Rect(r.x + r.width - 196f * Scale, r.y + r.height - 48f * Scale, 84f * Scale, 30f * Scale), MenuKitLoc.T("menu.cancel"), Styles.Button))
                _modalOpen = false;
            if (GUI.Button(new Rect(r.x + r.width - 102f * Scale, r.y + r.height - 48f * Scale, 84f * Scale, 30f * Scale), MenuKitLoc.T("menu.confirm"), Styles.AccentButton))
            {
                // The dialog is marked closed before the callback runs, so an accept action that
                // calls ShowModal opens a new dialog rather than having it closed at once. A
                // throwing callback is logged and the dialog stays closed.
                _modalOpen = false;
                try { if (_modalAccept != null) _modalAccept(); }
                catch (Exception e) { MenuKitRuntime.LogWarn("modal action: " + e.Message); }
            }
#pragma warning restore CS0618
            // Depth goes back to the default so drawing later in this pass is not raised along
            // with the modal.
            GUI.depth = 0;
        }

        /// <summary>
        /// Collapsible section header (foldout). Shows a chevron and toggles;
        /// draws body contents when expanded. <paramref name="content"/> is called
        /// after the header when open, with the same rect-based layout as elsewhere.
        /// Returns the updated expanded state.
        /// </summary>
        public static bool Foldout(Rect header, string title, bool expanded, Action content, float contentHeight)
        {
#pragma warning disable CS0618
            // The whole header rect is the click target. The body runs in the same call right
            // after the header; the caller lays out the body rects and must store the returned
            // state, because nothing here keeps it.
            if (GUI.Button(header, (expanded ? "▾ " : "▸ ") + title, Styles.BreadcrumbActive))
                expanded = !expanded;
            if (expanded && content != null) content();
#pragma warning restore CS0618
            return expanded;
        }

        // ---------------------------------------------------------------
        // scale — cached uniform scale factor (set by host each OnGUI)
        // ---------------------------------------------------------------

        public static float Scale = 1f;

        // ---------------------------------------------------------------
        // Panels / text
        // ---------------------------------------------------------------

        /// <summary>
        /// Draw a themed panel background at <paramref name="r"/>: glass overlay when
        /// Theme.Glass is on, otherwise the plain rounded fill. Prefer this over drawing
        /// the rounded texture directly so themed panels pick up the glass effect.
        /// </summary>
        private static void PanelBg(Rect r, int radius, Color fallback)
        {
            // Falls back to the plain rounded texture both when no style set is assigned and when
            // GlassStyleFor yields null, so callers never need to check the theme.
            var gs = Styles != null ? Styles.GlassStyleFor(radius, fallback) : null;
            if (gs != null) GUI.Box(r, GUIContent.none, gs);
            else GUI.DrawTexture(r, MenuKitStyles.Rounded(radius, fallback));
        }

        public static void Label(Rect r, string text, bool muted = false)
        {
            GUI.Label(r, text, muted ? Styles.Muted : Styles.Label);
        }

        public static void Caption(Rect r, string text)
        {
            GUI.Label(r, text, Styles.Caption);
        }

        public static void Title(Rect r, string text)
        {
            GUI.Label(r, text, Styles.Title);
        }

        public static void Divider(Rect r)
        {
            GUI.DrawTexture(new Rect(r.x, r.y, r.width, 1f), MenuKitStyles.Rounded(1, Styles.Theme.Border));
        }

        public static void Section(Rect r, string text, bool highlighted = false)
        {
            // A highlighted section gets the accent hue at 20% alpha under the whole row, and its
            // left bar switches from the border colour to the accent.
            if (highlighted)
            {
                Color hi = new Color(Styles.Theme.Accent.r, Styles.Theme.Accent.g, Styles.Theme.Accent.b, 0.2f);
                GUI.DrawTexture(r, MenuKitStyles.Rounded(6, hi));
            }
            GUI.DrawTexture(new Rect(r.x, r.y + 4f * Scale, 3f * Scale, r.height - 8f * Scale),
                MenuKitStyles.Rounded(2, highlighted ? Styles.Theme.Accent : Styles.Theme.Border));
            // The text is wrapped in bold rich-text tags before drawing.
            GUI.Label(new Rect(r.x + 10f * Scale, r.y, r.width - 10f * Scale, r.height), "<b>" + text + "</b>", Styles.Subtitle);
        }

        // ---------------------------------------------------------------
        // Buttons / icon buttons
        // ---------------------------------------------------------------

        public static bool Button(Rect r, string text, bool enabled = true, bool accent = false, bool danger = false)
        {
            // GUI.enabled is saved and restored so that a disabled button does not disable the
            // controls drawn after it, nor enable itself inside disabled GUI. Danger takes precedence
            // over accent when both are set.
            bool oldEnabled = GUI.enabled;
            GUI.enabled = oldEnabled && enabled;
            GUIStyle st = danger ? Styles.DangerButton : (accent ? Styles.AccentButton : Styles.Button);
            bool clicked = GUI.Button(r, text, st);
            GUI.enabled = oldEnabled;
            return clicked;
        }

        /// <summary>Sidebar navigation item: glyph + label + left accent bar when active.</summary>
        public static bool NavButton(Rect r, string glyph, string label, bool active)
        {
            // The button is drawn first with no content so the glyph, accent bar and label paint
            // over its background while the whole row stays clickable.
            bool clicked = GUI.Button(r, GUIContent.none, active ? Styles.NavItemActive : Styles.NavItem);
            if (active)
                GUI.DrawTexture(new Rect(r.x, r.y + 7f * Scale, 3f * Scale, r.height - 14f * Scale), MenuKitStyles.Rounded(2, Styles.Theme.Accent));
            GUI.Label(new Rect(r.x + 14f * Scale, r.y, 22f * Scale, r.height), glyph, active ? Styles.NavGlyphActive : Styles.NavGlyph);
            GUI.Label(new Rect(r.x + 36f * Scale, r.y, r.width - 44f * Scale, r.height), label, active ? Styles.Label : Styles.Muted);
            return clicked;
        }

        /// <summary>Square icon button; shows the tooltip text on hover.</summary>
        public static bool IconButton(Rect r, string glyph, string tooltip)
        {
            bool clicked = GUI.Button(r, glyph, Styles.IconButton);
            // Only paint the tooltip while the pointer sits over the icon.
            if (!string.IsNullOrEmpty(tooltip) && r.Contains(Event.current.mousePosition))
            {
                // The tooltip sits under the icon, shifted 40 left and 110 wide at Scale 1, so it
                // can extend past both sides of a small icon.
                GUI.Label(new Rect(r.x - 40f * Scale, r.yMax + 4f * Scale, 110f * Scale, 22f * Scale), tooltip, Styles.Caption);
            }
            return clicked;
        }

        /// <summary>Badge: accent pill (error/off) or muted pill (info). Returns drawn width.</summary>
        public static float Badge(Rect r, string text, bool accent = false)
        {
            GUIStyle st = accent ? Styles.BadgeAccent : Styles.Badge;
            Vector2 sz = st.CalcSize(new GUIContent(text));
            // The width fits the text plus 4 scaled units but never exceeds r, and the pill is
            // centred vertically at 20 tall. Example: text measuring 50 in a 200-wide rect gives
            // 54 at Scale 1. Callers can advance x by the returned width.
            float w = Mathf.Min(r.width, sz.x + 4f * Scale);
            GUI.Label(new Rect(r.x, r.y + (r.height - 20f * Scale) / 2f, w, 20f * Scale), text, st);
            return w;
        }

        /// <summary>Star toggle for favorites (★ filled / ☆ outline).</summary>
        public static bool StarButton(Rect r, bool active)
        {
            // The content colour is restored afterwards so only the star glyph takes the accent or
            // muted tint.
            Color old = GUI.contentColor;
            GUI.contentColor = active ? Styles.Theme.Accent : Styles.Theme.Muted;
            bool clicked = GUI.Button(r, active ? "★" : "☆", Styles.Star);
            GUI.contentColor = old;
            return clicked;
        }

        /// <summary>Stat card for the home dashboard: value/label with optional accent sheen.</summary>
        public static void StatCard(Rect r, string value, string label, string hint = null, bool accent = false)
        {
            // Accent cards blend 12% of the accent into the card colour and add a left bar; the
            // hint line is skipped when the hint is null or empty.
            Color bg = accent ? MenuKitStyles.Mix(Styles.Theme.Card, Styles.Theme.Accent, 0.12f) : Styles.Theme.Card;
            GUI.DrawTexture(r, MenuKitStyles.Rounded(10, bg));
            if (accent) GUI.DrawTexture(new Rect(r.x, r.y + 10f * Scale, 3f * Scale, r.height - 20f * Scale),
                MenuKitStyles.Rounded(2, Styles.Theme.Accent));
            GUI.Label(new Rect(r.x + 14f * Scale, r.y + 8f * Scale, r.width - 22f * Scale, 34f * Scale), value, Styles.StatValue);
            GUI.Label(new Rect(r.x + 14f * Scale, r.y + 42f * Scale, r.width - 22f * Scale, 20f * Scale), label, Styles.StatLabel);
            if (!string.IsNullOrEmpty(hint)) GUI.Label(new Rect(r.x + 14f * Scale, r.y + 60f * Scale, r.width - 22f * Scale, 20f * Scale), hint, Styles.Caption);
        }

        // ---------------------------------------------------------------
        // Toggle (visual switch; label optionally drawn by caller)
        // ---------------------------------------------------------------

        public static bool Toggle(Rect r, string label, ref bool value)
        {
            // The track sits at the left edge, 40 wide at Scale 1, and the label starts 10 further
            // right; the label width never goes below zero.
            float trackH = Mathf.Min(r.height, 24f * Scale);
            float trackW = 40f * Scale;
            Rect track = new Rect(r.x, r.y + (r.height - trackH) / 2f, trackW, trackH);
            DrawTrack(track, value);
            if (!string.IsNullOrEmpty(label))
            {
                GUI.Label(new Rect(r.x + trackW + 10f * Scale, r.y, Mathf.Max(0f, r.width - trackW - 10f * Scale), r.height), label, Styles.Label);
            }
            // An invisible button is drawn over the whole rect after the visuals, so clicking the
            // label also flips the value. Returns true only on the event that toggled it.
            if (GUI.Button(new Rect(r.x, r.y, r.width, r.height), GUIContent.none, GUIStyle.none))
            {
                value = !value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compact switch for dense rows: right-aligned within r, no drawn label, click target only on the track.
        /// Returns true when the user clicks and toggles. Safe to draw alongside IconButtons in scrollable lists.
        /// </summary>
        public static bool ToggleCompact(Rect r, ref bool value)
        {
            float trackH = 24f * Scale;
            // The track is pinned to the right edge of r and only the track takes clicks, so other
            // controls can share the left part of the row.
            Rect track = new Rect(r.xMax - 40f * Scale, r.y + (r.height - trackH) / 2f, 40f * Scale, trackH);
            DrawTrack(track, value);
            if (GUI.Button(track, GUIContent.none, GUIStyle.none))
            {
                value = !value;
                return true;
            }
            return false;
        }

        private static void DrawTrack(Rect track, bool value)
        {
            // On uses the accent fill, off uses the alternate panel colour.
            Color bg = value ? Styles.Theme.Accent : Styles.Theme.PanelAlt;
            GUI.DrawTexture(track, MenuKitStyles.Rounded(10, bg));
            // The thumb is white when BestOn chooses white for the fill and near-black otherwise,
            // which keeps contrast on both light and dark accents.
            Color thumb = MenuKitStyles.BestOn(bg) == Color.white ? Color.white : new Color(0.10f, 0.11f, 0.12f, 1f);
            // The thumb slides between the ends: in a 40-wide track at Scale 1 it spans x+22 to
            // x+38 when on and x+2 to x+18 when off.
            GUI.DrawTexture(new Rect(value ? track.xMax - 18f * Scale : track.x + 2f * Scale, track.y + 2f * Scale, 16f * Scale, track.height - 4f * Scale),
                MenuKitStyles.Rounded(8, thumb));
        }

        // ---------------------------------------------------------------
        // Slider
        // ---------------------------------------------------------------

        public static float Slider(Rect r, string label, float value, float min, float max)
        {
            // The default format shows two decimals.
            return Slider(r, label, value, min, max, "0.00");
        }

        public static float Slider(Rect r, string label, float value, float min, float max, string format)
        {
            GUI.Label(new Rect(r.x, r.y, 168f * Scale, r.height), label, Styles.Label);
            float trackX = r.x + 172f * Scale;
            // Layout is a 168-wide label, a track starting at 172 and a 58-wide readout at the
            // right. Example: r.width 400 at Scale 1 gives a 166-wide track; the track is never
            // narrower than 60 scaled, even if that overflows r.
            float trackW = Mathf.Max(60f * Scale, r.width - 172f * Scale - 62f * Scale);
            float v = GUI.HorizontalSlider(new Rect(trackX, r.y + 9f * Scale, trackW, 16f * Scale),
                value, min, max, Styles.SliderTrack, Styles.SliderThumb);
            GUI.Label(new Rect(r.xMax - 58f * Scale, r.y, 58f * Scale, r.height), value.ToString(format), Styles.Muted);
            return v;
        }

        // ---------------------------------------------------------------
        // Dropdown (click-to-open option list; list drawn as overlay at
        // depth -3 so it appears above the ScrollView content)
        // ---------------------------------------------------------------

        private static string _openDropdown;
        /// <summary>
        /// Only one dropdown is open at a time. _openDropdown holds its id and _ddOptions holds the
        /// array the caller passed when it opened.
        /// </summary>
        private static Rect _ddBox;        // overlay popup rect, LOCAL content coords (above background)
        private static Rect _ddScreenBox;  // control rect converted to absolute screen coords (at open time)
        private static string[] _ddOptions;
        private static int _ddIndex;
        // Result is carried across the two-phase (layout/repaint) overlay call.
        private static string _ddResultId;
        /// <summary>
        /// -1 means no pending result; an index of 0 or more is a click waiting for the Dropdown
        /// call with the matching id.
        /// </summary>
        private static int _ddResultIndex = -1;

        /// <summary>Currently open dropdown (call sites can block background scroll while open).</summary>
        public static bool IsDropdownOpen { get { return _openDropdown != null; } }

        public static void CloseDropdown()
        {
            // Also discards any pending result, so a selection that has not yet been picked up is
            // lost.
            _openDropdown = null;
            _ddOptions = null;
            _ddResultId = null;
            _ddResultIndex = -1;
        }

        public static bool Dropdown(Rect r, string id, string label, string[] options, ref int index)
        {
            bool changed = false;
            // Picks up a row clicked in the overlay on an earlier pass. The result is consumed
            // once, so only this call returns true.
            if (_ddResultId == id && _ddResultIndex >= 0)
            {
                index = _ddResultIndex;
                _ddResultId = null;
                _ddResultIndex = -1;
                changed = true;
            }

            // The label gets at most 140 scaled or 40% of the row; at Scale 1 a 300-wide row gives
            // 120. With no label, the button takes the full width.
            float labelW = Mathf.Min(140f * Scale, r.width * 0.4f);
            if (!string.IsNullOrEmpty(label))
                GUI.Label(new Rect(r.x, r.y, labelW, r.height), label, Styles.Label);

            Rect box = new Rect(r.x + (string.IsNullOrEmpty(label) ? 0f : labelW), r.y, r.width - (string.IsNullOrEmpty(label) ? 0f : labelW), r.height);
            // Only the displayed index is clamped; index itself is unchanged. -1 shows the first
            // option, 7 with three options shows the last, and null or empty options show a dash.
            string cur = options != null && options.Length > 0 ? options[Mathf.Clamp(index, 0, options.Length - 1)] : "—";
            bool isOpen = _openDropdown == id && _ddOptions != null;
            if (GUI.Button(box, cur + (isOpen ? "   ▲" : "   ▼"), Styles.Button))
            {
                // Clicking the open dropdown's own button closes it; clicking another dropdown's
                // button moves the single open slot to that one.
                if (isOpen)
                {
                    CloseDropdown();
                }
                else
                {
                    _openDropdown = id;
                    _ddOptions = options;
                    _ddIndex = index;
                    _ddBox = box;     // local content coords, kept for any overlay that needs them
                    // The screen position is captured when the dropdown opens, so the popup stays
                    // where it opened even if the page scrolls afterwards.
                    _ddScreenBox = new Rect(ToScreen(box.position), box.size);
                }
            }
            return changed;
        }

        /// <summary>
        /// Draw the dropdown popup at depth -3 (above ScrollView content and the modal).
        /// Call once per OnGUI pass after DrawPage(). Closes on click-outside and Esc.
        /// </summary>
        public static void DrawDropdownOverlay()
        {
#pragma warning disable CS0618
            // Also returns when the option list is empty, so no popup is drawn for it.
            if (_openDropdown == null || _ddOptions == null || _ddOptions.Length == 0) return;

            // Escape is checked before any layout, so it closes the list wherever the pointer is.
            if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)
            { CloseDropdown(); return; }

            GUI.depth = -3;  // above ScrollView (0) and modal (-2); negative = higher

            // Root OnGUI, depth -3: overlay coordinates are absolute screen.
            float rowH = 28f * Scale;
            // Height is one 28-scaled row per option plus 8 of padding, width is at least 120
            // scaled, and x is clamped to keep 6 px from either screen edge.
            float listH = _ddOptions.Length * rowH + 8f * Scale;
            float listW = Mathf.Max(_ddScreenBox.width, 120f * Scale);
            float lx = Mathf.Clamp(_ddScreenBox.x, 6f, Mathf.Max(6f, Screen.width - listW - 6f));
            float ly = _ddScreenBox.yMax + 2f;
            // Example at Scale 1 with five options: listH is 148. A box ending at y 1000 on a
            // 1080-tall screen would reach 1150, past 1072, so a box whose top is at 970 opens
            // upward to 970 − 148 − 2 = 820.
            if (ly + listH > Screen.height - 8f)               // doesn't fit below: open upward
            {
                float up = _ddScreenBox.y - listH - 2f;
                // If the list fits neither below nor above, it is placed to end 8 px above the
                // screen bottom, but never higher than 6.
                ly = up > 6f ? up : Mathf.Max(6f, Screen.height - listH - 8f);  // doesn't fit above either: keep onscreen
            }
            var list = new Rect(lx, ly, listW, listH);

            // Any mouse press outside the list closes it and returns before drawing; the event is
            // not marked used here.
            if (Event.current.type == EventType.MouseDown && !list.Contains(Event.current.mousePosition))
            { CloseDropdown(); return; }   // click outside = close

            // The border is a rounded rect 1 px larger on each side, drawn behind the panel.
            GUI.DrawTexture(new Rect(list.x - 1f, list.y - 1f, list.width + 2f, list.height + 2f), MenuKitStyles.Rounded(9, Styles.Theme.Border));
            PanelBg(list, 8, Styles.Theme.PanelAlt);
            for (int i = 0; i < _ddOptions.Length; i++)
            {
                var row = new Rect(list.x + 4f * Scale, list.y + 4f * Scale + i * rowH, list.width - 8f * Scale, rowH - 2f * Scale);
                // The row for the index at open time uses the active style.
                bool sel = i == _ddIndex;
                if (GUI.Button(row, _ddOptions[i], sel ? Styles.NavItemActive : Styles.NavItem))
                {
                    // The choice is stored against the dropdown id instead of being returned,
                    // because the overlay runs apart from the Dropdown call. Id and options are
                    // cleared but the result is kept; break stops the remaining rows.
                    _ddResultId = _openDropdown;
                    _ddResultIndex = i;
                    _openDropdown = null;
                    _ddOptions = null;
                    break;
                }
            }
            GUI.depth = 0;
#pragma warning restore CS0618
        }

        // ---------------------------------------------------------------
        // TextField (with placeholder)
        // ---------------------------------------------------------------

        public static string TextField(Rect r, string value, int maxLength = 128)
        {
            // A null value becomes an empty string, and GUI.TextField limits input to maxLength
            // characters.
            return GUI.TextField(r, value ?? "", maxLength, Styles.TextField);
        }

        public static string TextField(Rect r, string value, string placeholder, int maxLength = 128)
        {
            string next = GUI.TextField(r, value ?? "", maxLength, Styles.TextField);
            // The placeholder shows whenever the current text is empty. It is drawn over the field
            // with GUI disabled so it renders dimmed, and the enabled state is restored
            // afterwards.
            if (string.IsNullOrEmpty(next) && !string.IsNullOrEmpty(placeholder))
            {
                bool oldEnabled = GUI.enabled;
                GUI.enabled = false;
                GUI.Label(new Rect(r.x + 9f * Scale, r.y, r.width - 16f * Scale, r.height), placeholder, Styles.Muted);
                GUI.enabled = oldEnabled;
            }
            return next;
        }

        // ---------------------------------------------------------------
        // Card / scroll list
        // ---------------------------------------------------------------

        public static void Card(Rect r)
        {
            // A rounded fill of radius 10 plus a 1 px border line along the top edge.
            GUI.DrawTexture(r, MenuKitStyles.Rounded(10, Styles.Theme.Card));
            // subtle top edge
            GUI.DrawTexture(new Rect(r.x, r.y, r.width, 1f), MenuKitStyles.Rounded(1, Styles.Theme.Border));
        }

        /// <summary>
        /// ScrollView with explicit content size; drawItem is called with the content rect
        /// so items lay out in content space. Returns new scrollPosition.
        /// </summary>
        public static Vector2 ScrollList(Rect r, Vector2 scroll, float contentHeight, Action<Rect> drawItem)
        {
            // Content width leaves room for the vertical scrollbar.
            Rect content = new Rect(0f, 0f, r.width - 16f, Mathf.Max(contentHeight, r.height));
            // Nested lists must not clobber the mouse context of the outer scroll view.
            Rect oldView = ViewRect;
            // The outer view is saved so the nested list can point hover and popup conversions at
            // itself; it is restored after EndScrollView so the outer page's conversions stay
            // correct.
            Vector2 oldScroll = ViewScroll;
            SetView(r, scroll);
            // The content is never shorter than r, so a list whose items fit does not scroll.
            scroll = GUI.BeginScrollView(r, scroll, content);
            // The view is set again with the scroll returned by BeginScrollView, so items drawn
            // inside see this frame's offset.
            SetView(r, scroll);
            if (drawItem != null) drawItem(content);
            GUI.EndScrollView();
            ViewRect = oldView;
            ViewScroll = oldScroll;
            return scroll;
        }

        /// <summary>Page title/description header row with optional highlight banner.</summary>
        public static void PageHeader(Rect r, string title, string desc, bool highlighted)
        {
            // The banner uses the accent at 16% alpha over the whole header. The description sits
            // 38 below the title's top and is skipped when empty.
            if (highlighted)
            {
                Color hi = new Color(Styles.Theme.Accent.r, Styles.Theme.Accent.g, Styles.Theme.Accent.b, 0.16f);
                GUI.DrawTexture(r, MenuKitStyles.Rounded(8, hi));
            }
            GUI.Label(new Rect(r.x + 12f * Scale, r.y + 4f * Scale, r.width - 24f * Scale, 32f * Scale), title, Styles.Title);
            if (!string.IsNullOrEmpty(desc))
                GUI.Label(new Rect(r.x + 12f * Scale, r.y + 38f * Scale, r.width - 24f * Scale, 34f * Scale), desc, Styles.Muted);
        }
    }
}
