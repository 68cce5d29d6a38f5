/*
 * The host panel's palette and the few textures its widgets draw with: rounded fills (shared with
 * MenuKit's texture cache), a vertical gradient, and helpers that draw a card, the panel's
 * background and a thin border. Colours follow MenuKit's Graphite theme, with #FF5A36 as accent.
 */
using System.Collections.Generic;
using RepoManagerMod.MenuKit;
using UnityEngine;

namespace RepoManagerMod.UI;

internal static class Theme
{
    public static readonly Color Accent = Hex(0xFF5A36);
    public static readonly Color AccentSoft = new Color(Accent.r, Accent.g, Accent.b, 0.22f);
    public static readonly Color GlassFill = Hex(0x111A21, 0.94f);
    public static readonly Color GlassFillAlt = Hex(0x18242D, 0.96f);
    public static readonly Color RowHover = Hex(0x22323D);
    public static readonly Color TextPrimary = Hex(0xEAF3F8);
    public static readonly Color TextSecondary = Hex(0x91A7B5);
    public static readonly Color TextDisabled = Hex(0x56656F);
    public static readonly Color ToggleOff = Hex(0x3A5363);
    public static readonly Color CardStroke = Hex(0x3A5363, 0.8f);
    public static readonly Color HealthBar = Hex(0x65D38B);
    public static readonly Color InputBg = Hex(0x1D2B35);
    public static readonly Color HaloTint = new Color(Accent.r, Accent.g, Accent.b, 0.08f);
    public static readonly Color PopupBg = Hex(0x141E25, 0.98f);
    public static readonly Color Shadow = new Color(0f, 0f, 0f, 0.45f);

    private static readonly Dictionary<string, Texture2D> Gradients = new Dictionary<string, Texture2D>();

    private static Color Hex(int rgb, float a = 1f) =>
        new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, a);

    /// <summary>
    /// A rounded fill from MenuKit's shared cache. MenuKit sizes the texture from the radius, so
    /// <paramref name="size"/> asks for nothing more.
    /// </summary>
    public static Texture2D RoundedRect(float radius, Color color, int size = 64) =>
        MenuKitStyles.Rounded(Mathf.RoundToInt(radius), color);

    /// <summary>A 1×16 texture fading from top to bottom, cached per colour pair.</summary>
    public static Texture2D VGradient(Color top, Color bottom)
    {
        string key = top + "|" + bottom;
        if (Gradients.TryGetValue(key, out var cached)) return cached;
        var tex = new Texture2D(1, 16) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
        var pixels = new Color[16];
        // Texture rows run bottom-up, so row 15 is the top colour.
        for (int y = 0; y < 16; y++) pixels[y] = Color.Lerp(bottom, top, y / 15f);
        tex.SetPixels(pixels);
        tex.Apply();
        Gradients[key] = tex;
        return tex;
    }

    /// <summary>A 1 px frame, accent at the top fading to the card stroke at the bottom.</summary>
    public static void DrawGradientBorder(Rect r, float radius)
    {
        Texture2D side = VGradient(Accent * 0.8f, CardStroke);
        GUI.DrawTexture(new Rect(r.x + radius, r.y, r.width - radius * 2f, 1f), VGradient(Accent * 0.8f, Accent * 0.8f));
        GUI.DrawTexture(new Rect(r.x + radius, r.yMax - 1f, r.width - radius * 2f, 1f), VGradient(CardStroke, CardStroke));
        GUI.DrawTexture(new Rect(r.x, r.y + radius, 1f, r.height - radius * 2f), side);
        GUI.DrawTexture(new Rect(r.xMax - 1f, r.y + radius, 1f, r.height - radius * 2f), side);
    }

    public static void DrawCard(Rect r)
    {
        GUI.DrawTexture(r, RoundedRect(10f, GlassFill), ScaleMode.StretchToFill, alphaBlend: true);
        DrawGradientBorder(r, 10f);
    }

    /// <summary>Shadow, fill and frame of the whole panel window.</summary>
    public static void DrawPanelBackground(Rect r)
    {
        GUI.DrawTexture(new Rect(r.x, r.y + 8f, r.width, r.height), RoundedRect(16f, Shadow), ScaleMode.StretchToFill, alphaBlend: true);
        GUI.DrawTexture(r, RoundedRect(14f, GlassFill), ScaleMode.StretchToFill, alphaBlend: true);
        DrawGradientBorder(r, 14f);
    }
}
