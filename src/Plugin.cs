/*
 * Boots the mod: Awake creates a hidden, scene-persistent host object that carries the
 * MenuKitRuntime. It initializes the runtime with the BepInEx config and registers the room
 * browser page. It then applies the RoomListPatch Harmony patches in a separate try, so a patch
 * failure only logs a warning. OnDestroy removes those patches again through the same Harmony
 * instance. Awake also builds the host panel (its config, state, permission and hotkey managers,
 * one GameBridge with the managers on it, the late-join bridge and enhancements) and registers the
 * late-join page beside the rooms page; Update toggles the panel on its hotkey and ticks spawning,
 * the join enhancements and the cheats, and OnGUI draws the panel when open and the HUD notices.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using RepoManagerMod.Core;
using RepoManagerMod.MenuKit;
using RepoManagerMod.Modules;
using RepoManagerMod.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RepoManagerMod;

[BepInPlugin(Guid, Name, Version)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "priveria.repomanager";
    public const string Name = "MenuKit 模组配置";
    public const string Version = "3.2.0";

    MenuKitRuntime _menuKit;
    Harmony _harmony;
    PanelState _state;
    PermissionManager _permission;
    HotkeyManager _hotkey;
    GameBridge _bridge;
    TabRenderer _renderer;
    SpawnManager _spawn;
    CheatManager _cheats;
    LateJoinEnhancements _enhancements;
    PanelWindow _panel;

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

            // 管理面板：配置、状态、权限、热键，以及挂在同一个 GameBridge 上的各模块。
            var config = new PluginConfig();
            Log.SetDebug(config.DebugLog.Value);
            config.DebugLog.SettingChanged += (_, _) => Log.SetDebug(config.DebugLog.Value);
            _state = new PanelState();
            _permission = new PermissionManager(config);
            _permission.Refresh();
            _hotkey = new HotkeyManager(config);
            _bridge = new GameBridge();
            var world = new WorldManager(_bridge);
            _spawn = new SpawnManager(_bridge);
            _cheats = new CheatManager(_bridge, config);
            var lateJoin = new LateJoinBridge();
            _enhancements = new LateJoinEnhancements(_bridge, config, world);
            _renderer = new TabRenderer
            {
                Players = new PlayerManager(_bridge), Spawn = _spawn, World = world, Cheats = _cheats,
                LateJoinBridge = lateJoin, Enhancements = _enhancements,
            };
            _panel = new PanelWindow(_state, config, _permission, _hotkey, _renderer);
            _menuKit.RegisterPage(new StarLinkMenuPage(_menuKit, lateJoin, _enhancements, _state, config, _permission));
            SceneManager.sceneLoaded += OnSceneLoaded;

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

    // A new scene gets a new SpawnManager: its catalogs hold the previous scene's spawner entries.
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        _permission.Refresh();
        _renderer.Spawn = _spawn = new SpawnManager(_bridge);
    }

    private void Update()
    {
        if (_panel == null) return;
        if (_hotkey.ConsumeToggleKey())
        {
            _state.IsOpen = !_state.IsOpen;
            if (_state.IsOpen) _permission.Refresh();
        }
        _spawn.Update(Time.deltaTime);
        _enhancements.Update(Time.deltaTime);
        _cheats.Tick();
    }

    private void LateUpdate()
    {
        // 面板打开时放开鼠标（游戏自己的光标管理每帧都会重新锁定）。
        if (_state == null || !_state.IsOpen) return;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void OnGUI()
    {
        if (_panel == null) return;
        _panel.Draw();
        HudBanner.Draw(_enhancements.Notices);
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        // _harmony is null when the outer setup failed before patching; exceptions during
        // unpatching are swallowed so shutdown never throws.
        try { _harmony?.UnpatchSelf(); } catch { }
    }
}
