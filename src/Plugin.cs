/*
 * Boots the mod: Awake creates a hidden, scene-persistent host object that carries the
 * MenuKitRuntime. It initializes the runtime with the BepInEx config and registers the room
 * browser page. It then applies the RoomListPatch Harmony patches in a separate try, so a patch
 * failure only logs a warning. OnDestroy removes those patches again through the same Harmony
 * instance.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using RepoManagerMod.Core;
using RepoManagerMod.MenuKit;
using UnityEngine;

namespace RepoManagerMod;

[BepInPlugin(Guid, Name, Version)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "priveria.repomanager";
    public const string Name = "MenuKit 模组配置";
    public const string Version = "3.2.0";

    MenuKitRuntime _menuKit;
    Harmony _harmony;

    private void Awake()
    {
        try
        {
            Log.Init(Logger);

            var host = new GameObject("MenuKitModConfig");
            // HideAndDontSave keeps the host out of the hierarchy, and DontDestroyOnLoad keeps it
            // and the runtime alive across scene loads.
            host.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(host);
            _menuKit = host.AddComponent<MenuKitRuntime>();
            _menuKit.Initialize(Config);
            _menuKit.RegisterPage(new RoomBrowserPage(_menuKit));

            // 房间页的「扫描」需要同时能拿到游戏自己的真房间列表。
            // 这里只挂回调，不改任何东西 —— 即使挂不上，页面也能自己扫描。
            try
            {
                _harmony = new Harmony(Guid);
                _harmony.PatchAll(typeof(RoomListPatch));
                Log.Info("[房间页] 已挂钩游戏服务器列表回调");
            }
            catch (System.Exception e) { Log.Warn("[房间页] 挂钩失败（仍然可以自己扫描）：" + e.Message); }

            Logger.LogInfo("[MenuKit 模组配置] 已加载；F6 主面板 / F7 快速面板，含公开房间页。");
        }
        catch (System.Exception e) { Logger.LogError($"[{Name}] 初始化失败：{e}"); }
    }

    private void OnDestroy()
    {
        // _harmony is null when the outer setup failed before patching; exceptions during
        // unpatching are swallowed so shutdown never throws.
        try { _harmony?.UnpatchSelf(); } catch { }
    }
}
