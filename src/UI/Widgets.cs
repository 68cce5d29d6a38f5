/*
 * Immediate-mode drawing helpers for the panel: each call draws a control and reports interaction
 * for the current OnGUI event, so callers must invoke them on every event in the same layout
 * order. Label and input styles are built from GUI.skin once per distinct key and kept in static
 * caches for the life of the process. Clickable widgets lay an invisible GUI.Button over
 * hand-drawn rounded textures from Theme. Dropdowns share static state: Dropdown records which one
 * is open, DrawDropdownPopup draws its list last so it sits on top, and ConsumePick hands the
 * chosen row back to the owner on a later call.
 */
using System.Collections.Generic;

using RepoManagerMod.Core;

using UnityEngine;

namespace RepoManagerMod.UI;

internal static class Widgets
{
	/// <summary>
	/// Shared by Label and LabelWrap; the "lbl_" and "lblw_" key prefixes keep the two kinds of
	/// style apart even for the same size and color.
	/// </summary>
	private static readonly Dictionary<string, GUIStyle> _styleCache = new Dictionary<string, GUIStyle>();

	/// <summary>
	/// Returns a rich-text, non-wrapping label style keyed by size, color channels (alpha
	/// included) rounded to two decimals, anchor and font style, so repeated calls with size 14,
	/// white, centred and bold always get back the same instance.
	/// </summary>
	public static GUIStyle Label(int size, Color color, TextAnchor anchor = TextAnchor.MiddleLeft, FontStyle style = FontStyle.Normal)
	{
		string key = $"lbl_{size}_{color.r:f2}_{color.g:f2}_{color.b:f2}_{color.a:f2}_{(int)anchor}_{style}";
		if (_styleCache.TryGetValue(key, out var value))
		{
			return value;
		}
		// Copies GUI.skin.label, which Unity only provides during OnGUI, so the first call for any
		// key has to happen inside a GUI pass.
		GUIStyle labelStyle = new GUIStyle(GUI.skin.label)
		{
			fontSize = size,
			normal = 
			{
				textColor = color
			},
			alignment = anchor,
			fontStyle = style,
			richText = true,
			wordWrap = false
		};
		_styleCache[key] = labelStyle;
		return labelStyle;
	}

	/// <summary>
	/// Wrapping variant for multi-line text, always aligned middle-left.
	/// </summary>
	public static GUIStyle LabelWrap(int size, Color color)
	{
		string key = $"lblw_{size}_{color.r:f2}_{color.g:f2}_{color.b:f2}_{color.a:f2}";
		if (_styleCache.TryGetValue(key, out var value))
		{
			return value;
		}
		GUIStyle wrapStyle = new GUIStyle(GUI.skin.label)
		{
			fontSize = size,
			normal = 
			{
				textColor = color
			},
			alignment = TextAnchor.MiddleLeft,
			richText = true,
			wordWrap = true
		};
		_styleCache[key] = wrapStyle;
		return wrapStyle;
	}

	/// <summary>在给定区域内绘制导航按钮并返回是否被点击。</summary>
	public static bool NavButton(Rect r, string label, bool selected)
	{
		// The invisible button is created first and spans the whole rect; the textures drawn after
		// it are only visuals and take no input.
		bool result = GUI.Button(r, GUIContent.none, GUIStyle.none);
		bool hovered = r.Contains(Event.current.mousePosition);
		Color color = (selected ? Theme.Accent : Theme.GlassFillAlt);
		if (selected)
		{
			// The selected item gets a soft halo 3px wider on every side, drawn before the fill so
			// the fill covers its centre.
			GUI.DrawTexture(new Rect(r.x - 3f, r.y - 3f, r.width + 6f, r.height + 6f), Theme.RoundedRect(8f, Theme.AccentSoft), ScaleMode.StretchToFill, alphaBlend: true);
		}
		else if (hovered)
		{
			GUI.DrawTexture(r, Theme.RoundedRect(8f, Theme.RowHover), ScaleMode.StretchToFill, alphaBlend: true);
		}
		GUI.DrawTexture(r, Theme.RoundedRect(8f, color), ScaleMode.StretchToFill, alphaBlend: true);
		Theme.DrawGradientBorder(r, 8f);
		Color textColor = (selected ? Color.white : (hovered ? Theme.TextPrimary : Theme.TextSecondary));
		GUI.Label(r, label, Label(15, textColor, TextAnchor.MiddleCenter, selected ? FontStyle.Bold : FontStyle.Normal));
		return result;
	}

	/// <summary>液态玻璃操作按钮；enabled=false 时呈禁用态。</summary>
	public static bool ActionButton(Rect r, string label, bool enabled, bool accent = false, bool primary = false, bool danger = false)
	{
		// Primary and danger buttons both take the accent look.
		accent = accent || primary || danger;
		// A disabled button creates no GUI.Button at all, so it can never report a click and
		// always returns false.
		if (!enabled)
		{
			GUI.DrawTexture(r, Theme.RoundedRect(8f, Theme.ToggleOff * 0.5f), ScaleMode.StretchToFill, alphaBlend: true);
			GUI.Label(r, label, Label(14, Theme.TextDisabled, TextAnchor.MiddleCenter));
			return false;
		}
		bool hovered = r.Contains(Event.current.mousePosition);
		bool result = GUI.Button(r, GUIContent.none, GUIStyle.none);
		Color color = (accent ? Theme.Accent : (hovered ? Theme.RowHover : Theme.GlassFillAlt));
		GUI.DrawTexture(r, Theme.RoundedRect(8f, color), ScaleMode.StretchToFill, alphaBlend: true);
		Color strokeColor = (hovered || accent ? Theme.Accent : Theme.CardStroke);
		DrawStroke(r, strokeColor);
		Color textColor = (accent ? Color.white : (hovered ? Theme.TextPrimary : Theme.TextSecondary));
		GUI.Label(r, label, Label(14, textColor, TextAnchor.MiddleCenter, accent ? FontStyle.Bold : FontStyle.Normal));
		return result;
	}

	/// <summary>
	/// Draws a 1px outline as four edge strips, using a single-color vertical gradient texture as a
	/// flat fill.
	/// </summary>
	private static void DrawStroke(Rect r, Color color)
	{
		Texture2D texture = Theme.VGradient(color, color);
		GUI.DrawTexture(new Rect(r.x, r.y, r.width, 1f), texture, ScaleMode.StretchToFill, alphaBlend: true);
		GUI.DrawTexture(new Rect(r.x, r.y + r.height - 1f, r.width, 1f), texture, ScaleMode.StretchToFill, alphaBlend: true);
		GUI.DrawTexture(new Rect(r.x, r.y, 1f, r.height), texture, ScaleMode.StretchToFill, alphaBlend: true);
		GUI.DrawTexture(new Rect(r.x + r.width - 1f, r.y, 1f, r.height), texture, ScaleMode.StretchToFill, alphaBlend: true);
	}

	/// <summary>
	/// Returns whether the switch was clicked this event, not the new value; the flipped value
	/// stays local, so the caller must invert its own state when this returns true.
	/// </summary>
	public static bool Toggle(Rect r, string label, string desc, bool value, bool enabled, out bool changed)
	{
		changed = false;
		GUI.Label(new Rect(r.x, r.y, r.width - 64f, r.height), "<b>" + label + "</b>  <color=#9FB6C4>" + desc + "</color>", Label(15, enabled ? Theme.TextPrimary : Theme.TextDisabled));
		// The switch is a 56x22 track at the right edge, vertically centred, which is why the
		// label width stops 64px short.
		Rect rect = new Rect(r.x + r.width - 60f, r.y + r.height / 2f - 11f, 56f, 22f);
		if (enabled && GUI.Button(rect, GUIContent.none, GUIStyle.none))
		{
			value = !value;
			changed = true;
		}
		Color color = (enabled ? (value ? Theme.Accent : Theme.ToggleOff) : (Theme.ToggleOff * 0.6f));
		if (value && enabled)
		{
			GUI.DrawTexture(new Rect(rect.x - 2f, rect.y - 2f, rect.width + 4f, rect.height + 4f), Theme.RoundedRect(11f, Theme.AccentSoft), ScaleMode.StretchToFill, alphaBlend: true);
		}
		GUI.DrawTexture(rect, Theme.RoundedRect(11f, color), ScaleMode.StretchToFill, alphaBlend: true);
		// The 16px knob sits at x+3 when off and at xMax-19 (x+37) when on, leaving a 3px margin
		// on each side of the 56px track.
		GUI.DrawTexture(new Rect(value ? (rect.xMax - 19f) : (rect.x + 3f), rect.y + 3f, 16f, 16f), Theme.RoundedRect(8f, Color.white), ScaleMode.StretchToFill, alphaBlend: true);
		return changed;
	}

	public static void HealthBar(Rect r, float ratio, bool dead)
	{
		GUI.DrawTexture(r, Theme.RoundedRect(6f, Theme.ToggleOff * 0.7f), ScaleMode.StretchToFill, alphaBlend: true);
		// Nothing is filled when dead or at a zero ratio; otherwise the ratio is clamped to 0..1,
		// so 1.5 draws a full bar.
		if (!dead && ratio > 0f)
		{
			GUI.DrawTexture(new Rect(r.x, r.y, r.width * Mathf.Clamp01(ratio), r.height), Theme.RoundedRect(6f, Theme.HealthBar), ScaleMode.StretchToFill, alphaBlend: true);
		}
	}

	public static int SliderRow(Rect r, string label, int value, int min, int max, out bool changed)
	{
		changed = false;
		GUI.Label(new Rect(r.x, r.y, 90f, r.height), label, Label(15, Theme.TextPrimary));
		// Layout: a 90px label, then a track from x+100 with 90px kept free on the right, so a
		// 240px row gets a 50px track.
		Rect rect = new Rect(r.x + 100f, r.y + r.height / 2f - 6f, r.width - 100f - 90f, 12f);
		GUI.DrawTexture(rect, Theme.RoundedRect(6f, Theme.ToggleOff), ScaleMode.StretchToFill, alphaBlend: true);
		// Fill fraction; a range with max<=min is drawn as an empty track. Example: 250000 in
		// 0..999999 fills about a quarter.
		float fill = ((max <= min) ? 0f : Mathf.InverseLerp(min, max, value));
		GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width * fill, rect.height), Theme.RoundedRect(6f, Theme.Accent), ScaleMode.StretchToFill, alphaBlend: true);
		// The 18px knob is centred on the end of the fill.
		GUI.DrawTexture(new Rect(rect.x + rect.width * fill - 9f, rect.y - 5f, 18f, 22f), Theme.RoundedRect(9f, Color.white), ScaleMode.StretchToFill, alphaBlend: true);
		// An unstyled HorizontalSlider over the track does the dragging; its float result is
		// rounded, and changed is set only when the rounded integer differs from the input.
		int sliderValue = Mathf.RoundToInt(GUI.HorizontalSlider(rect, value, min, max, GUIStyle.none, GUIStyle.none));
		if (sliderValue != value)
		{
			changed = true;
			value = sliderValue;
		}
		return value;
	}

	public static void SectionTitle(Rect r, string text)
	{
		GUI.Label(r, "<b>" + text + "</b>", Label(16, Theme.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold));
	}

	public static void FeedbackBanner(Rect r, PanelState state)
	{
		// Shown only while a message is set and real time has not passed FeedbackUntil;
		// realtimeSinceStartup keeps counting while the game's time scale is paused or slowed.
		if (!string.IsNullOrEmpty(state.FeedbackMessage) && !(Time.realtimeSinceStartup > state.FeedbackUntil))
		{
			Color color = (state.FeedbackOk ? Theme.HealthBar : Theme.Accent);
			GUI.DrawTexture(r, Theme.RoundedRect(8f, Theme.GlassFillAlt), ScaleMode.StretchToFill, alphaBlend: true);
			GUI.Label(r, (state.FeedbackOk ? "√ " : "× ") + state.FeedbackMessage, Label(14, color));
		}
	}

	/// <summary>
	/// With danger false this forwards to the plain Toggle; otherwise it draws the same switch with
	/// a warning-coloured, marked label and the same return rules.
	/// </summary>
	public static bool Toggle(Rect r, string label, string desc, bool value, bool enabled, bool danger, out bool changed)
	{
		if (!danger)
		{
			return Toggle(r, label, desc, value, enabled, out changed);
		}
		changed = false;
		string text = "<b><color=#FF5A36>⚠ " + label + "</color></b>  <color=#9FB6C4>" + desc + "</color>";
		GUI.Label(new Rect(r.x, r.y, r.width - 64f, r.height), text, Label(15, enabled ? Theme.TextPrimary : Theme.TextDisabled));
		Rect rect = new Rect(r.x + r.width - 60f, r.y + r.height / 2f - 11f, 56f, 22f);
		if (enabled && GUI.Button(rect, GUIContent.none, GUIStyle.none))
		{
			value = !value;
			changed = true;
		}
		Color color = (enabled ? (value ? Theme.Accent : Theme.ToggleOff) : (Theme.ToggleOff * 0.6f));
		if (value && enabled)
		{
			GUI.DrawTexture(new Rect(rect.x - 2f, rect.y - 2f, rect.width + 4f, rect.height + 4f), Theme.RoundedRect(11f, Theme.AccentSoft), ScaleMode.StretchToFill, alphaBlend: true);
		}
		GUI.DrawTexture(rect, Theme.RoundedRect(11f, color), ScaleMode.StretchToFill, alphaBlend: true);
		GUI.DrawTexture(new Rect(value ? (rect.xMax - 19f) : (rect.x + 3f), rect.y + 3f, 16f, 16f), Theme.RoundedRect(8f, Color.white), ScaleMode.StretchToFill, alphaBlend: true);
		return changed;
	}

	/// <summary>
	/// A copy of the 14pt label style with 10px left and 8px right padding, held in its own cache
	/// separate from the label styles.
	/// </summary>
	private static GUIStyle InputStyle(Color color)
	{
		string key = $"in_{color.r:f2}_{color.g:f2}_{color.b:f2}";
		if (_inputStyles.TryGetValue(key, out var value))
		{
			return value;
		}
		GUIStyle inputStyle = new GUIStyle(Label(14, color))
		{
			padding = new RectOffset(10, 8, 0, 0)
		};
		_inputStyles[key] = inputStyle;
		return inputStyle;
	}

	private static readonly Dictionary<string, GUIStyle> _inputStyles = new Dictionary<string, GUIStyle>();

	/// <summary>液态玻璃文本输入框；suffix 为框内右侧后缀文字（如 "ms"）。</summary>
	public static string TextField(Rect r, string text, bool enabled, int maxLength = 64, string suffix = "")
	{
		// A suffix reserves the rightmost 26px, so the editable area and its outline shrink and
		// the suffix is drawn outside them.
		Rect rect = (string.IsNullOrEmpty(suffix) ? r : new Rect(r.x, r.y, r.width - 26f, r.height));
		GUI.DrawTexture(rect, Theme.RoundedRect(8f, Theme.InputBg), ScaleMode.StretchToFill, alphaBlend: true);
		DrawStroke(rect, Theme.CardStroke);
		GUIStyle style = InputStyle(enabled ? Theme.TextPrimary : Theme.TextDisabled);
		string shown = text ?? "";
		// Text longer than maxLength is cut before display, so an over-long value comes back
		// truncated even if the user types nothing.
		if (shown.Length > maxLength)
		{
			shown = shown.Substring(0, maxLength);
		}
		// When disabled, no TextField is created; the text is only drawn as a label and returned
		// as given, apart from truncation.
		string result = (enabled ? GUI.TextField(rect, shown, style) : shown);
		if (!enabled)
		{
			GUI.Label(rect, shown, style);
		}
		if (!string.IsNullOrEmpty(suffix))
		{
			GUI.Label(new Rect(r.xMax - 24f, r.y, 22f, r.height), suffix, Label(13, Theme.TextDisabled, TextAnchor.MiddleRight));
		}
		return result;
	}

	/// <summary>带标签的数值输入行（整数）。</summary>
	public static string IntRow(Rect r, string label, string value, bool enabled, int maxLength = 8)
	{
		GUI.Label(new Rect(r.x, r.y, r.width - 96f, r.height), label, Label(14, enabled ? Theme.TextSecondary : Theme.TextDisabled));
		// The field is a fixed 92px at the right edge, inset 2px top and bottom; the label takes
		// the remaining width minus a 4px gap.
		return TextField(new Rect(r.xMax - 92f, r.y + 2f, 92f, r.height - 4f), value, enabled, maxLength);
	}

	/// <summary>药丸形徽章。</summary>
	public static void Chip(Rect r, string text, Color accent, bool filled = false)
	{
		Color color = (filled ? accent : Theme.HaloTint);
		// A radius of half the height makes both ends fully round; unfilled chips use the halo
		// tint with accent-coloured text.
		GUI.DrawTexture(r, Theme.RoundedRect(r.height / 2f, color), ScaleMode.StretchToFill, alphaBlend: true);
		DrawStroke(r, accent);
		Color textColor = (filled ? Color.white : accent);
		GUI.Label(r, text, Label(12, textColor, TextAnchor.MiddleCenter, FontStyle.Bold));
	}

	/// <summary>下拉框：点击收起/展开，展开时弹出选项卡（弹窗在 DrawDropdownPopup 中统一绘制）。</summary>
	public static int Dropdown(Rect r, string key, int index, string[] options, bool enabled)
	{
		bool hovered = enabled && r.Contains(Event.current.mousePosition);
		GUI.DrawTexture(r, Theme.RoundedRect(8f, hovered ? Theme.RowHover : Theme.InputBg), ScaleMode.StretchToFill, alphaBlend: true);
		// Only one dropdown can be open at a time, identified by key in the shared OpenKey, so
		// every dropdown drawn in a frame needs its own key.
		DrawStroke(r, (OpenKey == key) ? Theme.Accent : Theme.CardStroke);
		string text = ((options != null && index >= 0 && index < options.Length) ? options[index] : "—");
		GUI.Label(new Rect(r.x + 10f, r.y, r.width - 34f, r.height), text, Label(14, enabled ? Theme.TextPrimary : Theme.TextDisabled));
		GUI.Label(new Rect(r.xMax - 24f, r.y, 18f, r.height), (OpenKey == key) ? "▲" : "▼", Label(13, enabled ? Theme.TextSecondary : Theme.TextDisabled, TextAnchor.MiddleCenter));
		// Clicking the open box closes it; clicking another box moves OpenKey to that one, closing
		// the previous one.
		if (enabled && GUI.Button(r, GUIContent.none, GUIStyle.none))
		{
			OpenKey = ((OpenKey == key) ? null : key);
		}
		// While open, its rect, options and current index are stored for DrawDropdownPopup; a null
		// options array becomes empty, and the popup then closes itself.
		if (OpenKey == key)
		{
			_openRect = r;
			_openOptions = options ?? new string[0];
			_openIndex = index;
		}
		// Always returns the index it was given; a new choice arrives through ConsumePick on a
		// later call.
		return index;
	}

	private static string[] _openOptions = new string[0];

	private static int _pickedIndex = -1;

	public static string OpenKey;

	private static Rect _openRect;

	private static int _openIndex;

	private static string _pickedKey;

	public static Rect VisibleArea;

	/// <summary>在当前框架末尾绘制展开的下拉弹窗（须在所有内容之后调用才能浮在上层）。</summary>
	public static void DrawDropdownPopup(Rect viewport)
	{
		// A VisibleArea with non-zero height replaces the passed viewport for the fit check.
		if (VisibleArea.height > 0f)
		{
			viewport = VisibleArea;
		}
		if (string.IsNullOrEmpty(OpenKey))
		{
			return;
		}
		if (_openOptions.Length == 0)
		{
			OpenKey = null;
			return;
		}
		float width = Mathf.Max(_openRect.width, 150f);
		// Each row is 26px plus 8px of padding, capped at 216px, so at most eight rows fit; 3
		// options give an 86px popup, while 12 options are cut to 216px.
		float height = Mathf.Min(_openOptions.Length * 26f + 8f, 216f);
		float y = _openRect.yMax + 4f;
		// If the popup would run past the viewport bottom, it opens above the box instead, but
		// never above viewport.y.
		if (y + height > viewport.yMax)
		{
			y = Mathf.Max(viewport.y, _openRect.y - height - 4f);
		}
		Rect rect = new Rect(_openRect.x, y, width, height);
		GUI.DrawTexture(rect, Theme.RoundedRect(8f, Theme.PopupBg), ScaleMode.StretchToFill, alphaBlend: true);
		Theme.DrawGradientBorder(rect, 8f);
		for (int i = 0; i < _openOptions.Length; i++)
		{
			Rect row = new Rect(rect.x + 4f, rect.y + 4f + i * 26f, rect.width - 8f, 26f);
			// Rows beyond the capped height are neither drawn nor pickable.
			if (row.yMax > rect.yMax - 2f)
			{
				break;
			}
			bool hovered = row.Contains(Event.current.mousePosition);
			bool isCurrent = i == _openIndex;
			if (hovered)
			{
				GUI.DrawTexture(row, Theme.RoundedRect(6f, Theme.RowHover), ScaleMode.StretchToFill, alphaBlend: true);
			}
			GUI.Label(row, (isCurrent ? "● " : "   ") + _openOptions[i], Label(13, isCurrent ? Theme.Accent : (hovered ? Theme.TextPrimary : Theme.TextSecondary)));
			if (GUI.Button(row, GUIContent.none, GUIStyle.none))
			{
				// The pick is stored with its key instead of being returned, because the popup is
				// drawn after the owning Dropdown call has already finished for this frame.
				_pickedKey = OpenKey;
				_pickedIndex = i;
				OpenKey = null;
			}
		}
		// Any mouse press outside both the popup and its box closes it without a pick.
		if (Event.current.type == EventType.MouseDown && !rect.Contains(Event.current.mousePosition) && !_openRect.Contains(Event.current.mousePosition))
		{
			OpenKey = null;
		}
	}

	/// <summary>
	/// Reports a pending pick only once: the first call returns true with its key and row and then
	/// clears it, so the next call returns false, a null key and -1.
	/// </summary>
	public static bool ConsumePick(out string key, out int index)
	{
		key = _pickedKey;
		index = _pickedIndex;
		bool result = !string.IsNullOrEmpty(_pickedKey);
		_pickedKey = null;
		_pickedIndex = -1;
		return result;
	}

	/// <summary>液态玻璃搜索框。</summary>
	public static string SearchBox(Rect r, string text, string placeholder)
	{
		GUI.DrawTexture(r, Theme.RoundedRect(8f, Theme.InputBg), ScaleMode.StretchToFill, alphaBlend: true);
		// Text colour follows whether the incoming text is empty; the field uses the same padded
		// input style as TextField.
		GUIStyle style = InputStyle((!string.IsNullOrEmpty(text)) ? Theme.TextPrimary : Theme.TextDisabled);
		string result = GUI.TextField(r, text ?? "", style);
		// The placeholder is drawn over the field only during Repaint and only while the text is
		// empty.
		if (string.IsNullOrEmpty(text) && Event.current.type == EventType.Repaint)
		{
			GUI.Label(new Rect(r.x + 10f, r.y, r.width - 20f, r.height), placeholder, Label(14, Theme.TextDisabled));
		}
		return result;
	}
}
