/*
 * Renders up to three notices as stacked, centered banners near the top of the screen, walking the
 * list from its end so the newest sits highest. Each banner is drawn in layers: shadow, glass
 * fill, gradient border and a colored strip. The notice's Big flag picks its height and text
 * style.
 */
using System.Collections.Generic;
using RepoManagerMod.Core;
using RepoManagerMod.Modules;
using UnityEngine;

namespace RepoManagerMod.UI;

/// <summary>
/// 顶部通知横幅（至多 3 条叠放）。
/// </summary>
internal static class HudBanner
{
    const float Width = 460f;
    const float BigHeight = 46f;
    const float SmallHeight = 30f;

    public static void Draw(IReadOnlyList<HudNotice> notices)
    {
        if (notices == null || notices.Count == 0) return;

        var x = (Screen.width - Width) / 2f;
        var y = 24f;

        // 最新的通知排在最上面。
        int drawn = 0;
        // drawn and i advance together, so only the last three entries are shown; a Big notice
        // followed by a small one puts the second banner at y = 24 + 46 + 6 = 76.
        for (var i = notices.Count - 1; i >= 0 && drawn < 3; i--, drawn++)
        {
            var n = notices[i];
            var h = n.Big ? BigHeight : SmallHeight;
            var r = new Rect(x, y, Width, h);

            // 阴影 + 玻璃底 + 渐变描边 + 色条。
            GUI.DrawTexture(new Rect(r.x, r.y + 5, r.width, r.height), Theme.RoundedRect(8f, Theme.Shadow, 128), ScaleMode.StretchToFill);
            GUI.DrawTexture(r, Theme.RoundedRect(8f, Theme.GlassFill, 128), ScaleMode.StretchToFill);
            Theme.DrawGradientBorder(r, 8f);
            GUI.DrawTexture(new Rect(r.x + 6, r.y + 8, 3, r.height - 16), Theme.RoundedRect(1.5f, ColorOf(n.Kind), 128), ScaleMode.StretchToFill);

            GUI.Label(new Rect(r.x + 18, r.y, r.width - 30, r.height), n.Text,
                n.Big ? Widgets.Label(14, Theme.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold)
                      : Widgets.Label(13, Theme.TextSecondary));

            y += h + 6f;
        }
    }

    /// <summary>
    /// Success maps to the health-bar color; every other kind, Warn included, uses the accent
    /// color.
    /// </summary>
    static Color ColorOf(HudNoticeKind kind) => kind switch
    {
        HudNoticeKind.Success => Theme.HealthBar,
        HudNoticeKind.Warn => Theme.Accent,
        _ => Theme.Accent
    };
}
