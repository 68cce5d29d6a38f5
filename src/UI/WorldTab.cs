/*
 * Draws the world page from top to bottom with a running y cursor: money, free shop, scene
 * switching, completed layers, then extraction and map actions. Every action calls a WorldManager
 * method that returns an ok flag and a message, which PanelState.Notify turns into the banner
 * drawn at the top. Buttons need permission.CanUsePanel and, where a status exists, a supported
 * FeatureStatus. Text inputs are kept in PanelState so they persist between frames.
 */
using RepoManagerMod.Core;
using RepoManagerMod.Modules;

using UnityEngine;

namespace RepoManagerMod.UI;

internal sealed class WorldTab
{
	public void Draw(WorldManager world, PanelState state, PluginConfig config, PermissionManager permission, Rect area)
	{
		bool allowed = permission.CanUsePanel;
		float y = area.y;
		// The content width leaves 16px free on the right; the banner and the shop toggle use it.
		int width = (int)(area.width - 16f);
		Widgets.FeedbackBanner(new Rect(area.x, y, width, 28f), state);
		y += 40f;
		Widgets.SectionTitle(new Rect(area.x, y, 200f, 26f), "金钱");
		y += 36f;
		FeatureStatus moneyStatus = world.MoneyStatus;
		if (Widgets.ActionButton(new Rect(area.x, y, 110f, 28f), "读取金钱", allowed && moneyStatus.Supported))
		{
			var (ok, message) = world.ReadMoney(out var value);
			if (ok)
			{
				// A successful read updates both the slider and the text box; on failure only the
				// message is shown.
				state.MoneySlider = value;
				state.MoneyInput = value.ToString();
			}
			state.Notify(message, ok);
		}
		// Moving the slider writes its value into the text box, which 设定金钱 sends.
		state.MoneySlider = Widgets.SliderRow(new Rect(area.x + 124f, y, 240f, 28f), "金钱", state.MoneySlider, 0, 999999, out var moved);
		if (moved) state.MoneyInput = state.MoneySlider.ToString();
		state.MoneyInput = GUI.TextField(new Rect(area.x + 380f, y, 110f, 28f), state.MoneyInput);
		if (Widgets.ActionButton(new Rect(area.x + 500f, y, 110f, 28f), "设定金钱", allowed && moneyStatus.Supported, accent: true))
		{
			// The typed number wins; if it does not parse, for example "12a", the slider value is
			// sent instead.
			if (!int.TryParse(state.MoneyInput, out var amount))
			{
				amount = state.MoneySlider;
			}
			var (ok, message) = world.SetMoney(amount);
			state.Notify(message, ok);
		}
		y += 44f;
		Widgets.SectionTitle(new Rect(area.x, y, 200f, 26f), "商店");
		y += 36f;
		FeatureStatus shopStatus = world.ShopStatus;
		// Toggle reports a click, not the new value, so the state flag is flipped here before it
		// is applied.
		if (Widgets.Toggle(new Rect(area.x, y, width, 30f), "免费商店", shopStatus.Reason, state.FreeShopOn, allowed && shopStatus.Supported, out var changed) && changed)
		{
			state.FreeShopOn = !state.FreeShopOn;
			var (ok, message) = world.SetFreeShop(state.FreeShopOn);
			state.Notify(message, ok);
		}
		y += 44f;
		Widgets.SectionTitle(new Rect(area.x, y, 200f, 26f), "切换场景（输入索引）");
		y += 36f;
		// The three inputs are copied to locals, passed by ref to SwitchRow, and written back
		// afterwards.
		string levelInput = state.LevelIndexInput;
		string shopInput = state.ShopIndexInput;
		string arenaInput = state.ArenaIndexInput;
		SwitchRow(world.LevelStatus, "关卡", ref levelInput, allowed, area.x, ref y, world.SwitchLevel, state);
		SwitchRow(world.ShopStatus, "商店", ref shopInput, allowed, area.x, ref y, world.SwitchShop, state);
		SwitchRow(world.ArenaStatus, "竞技场", ref arenaInput, allowed, area.x, ref y, world.SwitchArena, state);
		state.LevelIndexInput = levelInput;
		state.ShopIndexInput = shopInput;
		state.ArenaIndexInput = arenaInput;
		y += 14f;
		Widgets.SectionTitle(new Rect(area.x, y, 200f, 26f), "层数进度");
		y += 36f;
		GUI.Label(new Rect(area.x, y, 120f, 26f), "已完成层数", Widgets.Label(14, Theme.TextSecondary));
		state.LayerInput = GUI.TextField(new Rect(area.x + 120f, y, 90f, 26f), state.LayerInput);
		if (Widgets.ActionButton(new Rect(area.x + 220f, y, 110f, 26f), "设置", allowed, accent: true))
		{
			// A failed parse leaves 0, so empty or invalid input sets zero layers; this button
			// checks only the permission.
			int.TryParse(state.LayerInput, out var layers);
			var (ok, message) = world.SetCompletedLayers(layers);
			state.Notify(message, ok);
		}
		y += 44f;
		Widgets.SectionTitle(new Rect(area.x, y, 200f, 26f), "撤离");
		y += 36f;
		Rect r = new Rect(area.x, y, 160f, 30f);
		if (Widgets.ActionButton(r, "激活下一撤离点", allowed && world.ExtractionStatus.Supported))
		{
			var (ok, message) = world.ActivateNextExtraction();
			state.Notify(message, ok);
		}
		// The extraction and map buttons share one rect, which moves 170px to the right for each
		// button.
		r.x += 170f;
		if (Widgets.ActionButton(r, "直接完成撤离", allowed && world.ExtractionStatus.Supported, accent: true))
		{
			var (ok, message) = world.CompleteExtraction();
			state.Notify(message, ok);
		}
		r.x += 170f;
		if (Widgets.ActionButton(r, "揭示地图", allowed && world.MapStatus.Supported))
		{
			var (ok, message) = world.RevealMap();
			state.Notify(message, ok);
		}
	}

	/// <summary>
	/// Draws a label, an index box and a switch button; input that does not parse is applied as
	/// index 0. When the feature is unsupported the row shows the status reason, and it always
	/// advances y by 38px.
	/// </summary>
	private static void SwitchRow(FeatureStatus status, string label, ref string input, bool allowed, float x, ref float y, System.Func<int, (bool ok, string message)> apply, PanelState state)
	{
		GUI.Label(new Rect(x, y, 90f, 26f), label, Widgets.Label(14, Theme.TextSecondary));
		input = GUI.TextField(new Rect(x + 96f, y, 90f, 26f), input);
		if (Widgets.ActionButton(new Rect(x + 196f, y, 110f, 26f), "切换", allowed && status.Supported))
		{
			int.TryParse(input, out var value);
			var (ok, message) = apply(value);
			state.Notify(message, ok);
		}
		if (!status.Supported)
		{
			GUI.Label(new Rect(x + 320f, y, 300f, 26f), status.Reason, Widgets.Label(12, Theme.TextDisabled));
		}
		y += 38f;
	}
}
