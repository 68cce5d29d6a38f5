/*
 * Runs an IMGUI overlay that shows either a full settings window or a compact quick panel.
 * Initialize binds the config, registers the built-in pages on a MenuPageStack and restores the
 * saved window rects. Update polls the Input System for hotkeys, Escape and pending key capture.
 * LateUpdate keeps the cursor free and the player action map disabled while open, and OnGUI draws
 * the active window. Window rects are stored in unscaled units and multiplied by _scale only when
 * drawn. OpenWindow saves the cursor state and Close restores it, and nothing runs until
 * Initialize sets Config.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using RepoManagerMod.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace RepoManagerMod.MenuKit;

/// <summary>
/// The single in-game screen system. Owns both windows (main menu and the quick panel),
/// the page stack, hotkeys, cursor unlocking, theming and scaling. LateUpdate re-asserts the
/// cursor state because this build's cursor manager fights any other owner every frame.
/// </summary>
public sealed class MenuKitRuntime : MonoBehaviour
{
    /// <summary>
    /// Selects which window OnGUI draws and which page Update ticks; Quick always uses _quickPage,
    /// whatever the stack top is.
    /// </summary>
    public enum WindowMode
    {
        Main,
        Quick
    }

    /// <summary>
    /// Layout sizes are in unscaled units, and every use multiplies them by _scale.
    /// </summary>
    private const float TopBarH = 54f;
    private const float SidebarW = 178f;
    private const float StatusH = 26f;
    private const float Pad = 12f;
    /// <summary>
    /// These minimums bound the stored base rects during resize and load, and at 80% they bound the
    /// drawn rects in ToScreenRect.
    /// </summary>
    private const float MinMainW = 880f;
    private const float MinMainH = 560f;
    private const float MinQuickW = 420f;
    private const float MinQuickH = 340f;

    /// <summary>
    /// Set in Initialize and cleared in OnDestroy.
    /// </summary>
    private static MenuKitRuntime _instance;
    /// <summary>
    /// Both reflection handles are static and cached after the first successful lookup in
    /// EnsureInputBlock; the "enabled" property is looked up on every call.
    /// </summary>
    private static FieldInfo _inputActionsField;
    private static PropertyInfo _playerMapProperty;

    private MenuKitPage _quickPage;
    /// <summary>
    /// Holds whether the search TextField had keyboard focus during the last OnGUI pass; Update
    /// reads it so hotkeys are ignored while typing.
    /// </summary>
    private bool _searchFocus;
    /// <summary>
    /// Set by Update on Escape and consumed in DrawMainWindow, because GUI.FocusControl only takes
    /// effect during an OnGUI pass.
    /// </summary>
    private bool _clearSearchFocus;
    /// <summary>
    /// Drag and resize state is shared by both windows, which works because OnGUI draws only one of
    /// them at a time.
    /// </summary>
    private bool _dragging;
    private Vector2 _dragOffset;
    private bool _resizing;
    private Vector2 _resizeStart;
    private Rect _resizeRect;
    private Rect _searchFieldRect;
    /// <summary>
    /// True only when OpenWindow actually switched to UI inputs, so Close restores player inputs
    /// only if it was the one that took them away.
    /// </summary>
    private bool _inputBlocked;
    /// <summary>
    /// The lock and visibility from before opening; _cursorSaved tells Close whether they are
    /// valid.
    /// </summary>
    private CursorLockMode _savedLock;
    private bool _savedVisible;
    private bool _cursorSaved;
    private MenuThemeId _theme;
    /// <summary>
    /// Effective scale, computed as clamp(UiScale, 0.75, 2) * Screen.height / 1080 and then clamped
    /// to 0.75..2.6. For example, UiScale 1 at 1440 rows gives 1.333, and UiScale 2 at 2160 rows
    /// gives 4, which is capped to 2.6.
    /// </summary>
    private float _scale;
    /// <summary>
    /// Non-null while a key capture is pending; Update then routes every frame to CaptureKey.
    /// </summary>
    private System.Action<KeyCode> _captureCallback;
    private string _search = "";
    /// <summary>
    /// Cache key for RefreshSearch, which rebuilds hits only when the query differs from it;
    /// DrawMainWindow sets it to null on every edit to force a rebuild.
    /// </summary>
    private string _lastSearchText = "";
    /// <summary>
    /// Page reopened by OpenWindow when RememberPage is on; kept up to date by the Stack.Changed
    /// handler.
    /// </summary>
    private string _lastPageId = "home";
    /// <summary>
    /// Main window position and size in unscaled units, overwritten from config by
    /// ApplyWindowFromConfig.
    /// </summary>
    private Rect _baseWindow = new Rect(0f, 0f, 1060f, 700f);
    private Rect _quickWindow = new Rect(0f, 0f, 600f, 486f);
    /// <summary>
    /// Compared by EnsureStyles against theme plus scale; Styles is also null at this point, so the
    /// first OnGUI always builds styles.
    /// </summary>
    private string _themeKey = "";
    /// <summary>
    /// Holds at most 8 hits, in page-then-mod order.
    /// </summary>
    private readonly List<MenuSearchEntry> _searchHits = new List<MenuSearchEntry>();
    private readonly List<MenuKitPage> _nav = new List<MenuKitPage>();
    /// <summary>
    /// Holds at most 10 keys, newest at index 0 and without duplicates.
    /// </summary>
    private readonly List<string> _recent = new List<string>();

    public MenuKitConfig Config { get; private set; }
    public MenuPageStack Stack { get; private set; }
    public MenuKitStyles Styles { get; private set; }
    public bool IsOpen { get; private set; }
    public WindowMode Mode { get; private set; }
    public bool IsQuick => Mode == WindowMode.Quick;
    /// <summary>
    /// Falls back to F6 and F7 only while Config is not yet bound.
    /// </summary>
    public KeyCode MenuKey => Config != null ? Config.MenuKey.Value : KeyCode.F6;
    public KeyCode QuickKey => Config != null ? Config.QuickKey.Value : KeyCode.F7;
    /// <summary>The theme's colours, widgets use these directly.</summary>
    public MenuKitStyles ThemeStyles => Styles;
    /// <summary>The live runtime, or null before Initialize and after destruction.</summary>
    public static MenuKitRuntime Instance => _instance;
    /// <summary>Most recent setting changes, newest first.</summary>
    public IReadOnlyList<string> Recent => _recent;

    // ---------------------------------------------------------------- lifecycle

    /// <summary>Logs through the normal Core logger, falls back to Unity if that is unavailable.</summary>
    public static void LogWarn(string message)
    {
        // A throwing Core logger must not break callers, so the same message goes to the Unity
        // console instead.
        try
        {
            Log.Warn("[MenuKit] " + message);
        }
        catch
        {
            Debug.LogWarning("[MenuKit] " + message);
        }
    }

    public void Initialize(ConfigFile file)
    {
        // Config is bound before favorites, language and theme are set, because each of them reads
        // one of its entries.
        _instance = this;
        Config = new MenuKitConfig();
        Config.Bind(file);
        MenuFavorites.Bind(Config.Favorites);
        MenuKitLoc.SetLanguage(Config.Language.Value);

        // An unparseable stored theme falls back to Graphite.
        _theme = MenuThemes.Parse(Config.Theme.Value, MenuThemeId.Graphite);
        // Same formula as RebuildStyles; it must run before ApplyWindowFromConfig, which divides
        // screen size by it.
        _scale = Mathf.Clamp(Config.UiScale.Value, 0.75f, 2.0f) * (Screen.height / 1080f);
        _scale = Mathf.Clamp(_scale, 0.75f, 2.6f);
        _themeKey = "";

        // Read before the stack is built: pushing the home page below records it as the last page.
        string lastPage = Config.LastPage.Value;
        Stack = new MenuPageStack();
        // Records the new top page, but persists it only in Main mode, so navigation inside the
        // quick panel never overwrites the remembered page. It then rebuilds the nav list, because
        // pages may have been registered or changed.
        Stack.Changed += delegate
        {
            MenuKitPage top = Stack.Top;
            if (top != null)
            {
                _lastPageId = top.Id;
                if (!IsQuick) Config.LastPage.Value = top.Id;
            }
            RebuildNav();
        };
        // Pushes home as the stack root; the restored last page is pushed on top of it by
        // OpenPageById below.
        BuildBuiltInPages();
        SceneManager.sceneLoaded += OnSceneLoaded;
        ApplyWindowFromConfig();
        // If the stored id is unknown or is "home", the stack stays at just the home page.
        OpenPageById(lastPage, false);
        if (IsOpen) Close(true);

        Log.Info("[MenuKit] 已初始化；菜单键 " + MenuKey + "，快速面板 " + QuickKey + "，主题 " + _theme);
    }

    private void BuildBuiltInPages()
    {
        var home = new HomePage(this);
        var settings = new SettingsPage(this);
        var components = new ComponentsPage(this);
        var about = new AboutPage(this);
        var mods = new ModsPage(this);
        _quickPage = new QuickPanelPage(this);
        // Array order is only the registration order; the sidebar order comes from NavOrder in
        // RebuildNav.
        foreach (MenuKitPage page in new MenuKitPage[] { home, mods, _quickPage, settings, components, about })
        {
            Stack.Register(page);
            // Collapsed state is read per page id, so it survives restarts.
            page.Collapsed = Config.ReadCollapsed(page.Id);
        }
        Stack.Push(home);
        RebuildNav();
    }

    /// <summary>
    /// Keeps only pages with InNav set and sorts them by NavOrder, then by Id ignoring case. For
    /// example, two pages with NavOrder 10 named "about" and "Home" list as about, then Home.
    /// </summary>
    private void RebuildNav()
    {
        _nav.Clear();
        foreach (MenuKitPage page in Stack.All)
        {
            if (page != null && page.InNav) _nav.Add(page);
        }
        _nav.Sort((x, y) =>
        {
            int order = x.NavOrder.CompareTo(y.NavOrder);
            if (order != 0) return order;
            return string.Compare(x.Id, y.Id, System.StringComparison.OrdinalIgnoreCase);
        });
    }

    /// <summary>
    /// Default rects are centred in unscaled coordinates. At 1920x1080 with scale 1, the main
    /// window lands at (430, 190), and the quick panel sits at x 1296 and y max(40, 129.6). The
    /// divisor is floored at 1, so a scale below 1 does not push the defaults off-screen. Stored
    /// sizes are then raised to the minimums.
    /// </summary>
    private void ApplyWindowFromConfig()
    {
        float s = Mathf.Max(1f, _scale);
        Rect mainDefault = new Rect((Screen.width / s - 1060f) / 2f, (Screen.height / s - 700f) / 2f, 1060f, 700f);
        _baseWindow = Config.ReadWindow(mainDefault);
        _baseWindow.width = Mathf.Max(MinMainW, _baseWindow.width);
        _baseWindow.height = Mathf.Max(MinMainH, _baseWindow.height);
        Rect quickDefault = new Rect(Screen.width / s - 600f - 24f, Mathf.Max(40f, Screen.height / s * 0.12f), 600f, 486f);
        _quickWindow = Config.ReadQuickRect(quickDefault);
        _quickWindow.width = Mathf.Max(MinQuickW, _quickWindow.width);
        _quickWindow.height = Mathf.Max(MinQuickH, _quickWindow.height);
    }

    /// <summary>Useful when a window ends up off-screen after a resolution change.</summary>
    public void ResetWindowPositions()
    {
        // Uses the same defaults as ApplyWindowFromConfig, where 624 is the 600 width plus a 24
        // margin, and blanks the stored rect entries.
        float s = Mathf.Max(1f, _scale);
        _baseWindow = new Rect((Screen.width / s - 1060f) / 2f, (Screen.height / s - 700f) / 2f, 1060f, 700f);
        _quickWindow = new Rect(Screen.width / s - 624f, Mathf.Max(40f, Screen.height / s * 0.12f), 600f, 486f);
        Config.WindowRect.Value = "";
        Config.QuickRect.Value = "";
    }

    // ---------------------------------------------------------------- pages

    /// <summary>Jumps to a page and shows it. Safe to call while the menu is open.</summary>
    public void OpenPageById(string id, bool pushRoot)
    {
        // Unknown ids are ignored. The page is pushed only when it is not already on top, so
        // repeated calls never stack duplicates of the same page.
        MenuKitPage target = Stack.Find(id);
        if (target == null) return;
        if (Stack.Count == 0) Stack.Push(target);
        else if (Stack.Top.Id != id) Stack.Push(target);
        _lastPageId = id;
    }

    public void RegisterPage(MenuKitPage page)
    {
        // Null pages are ignored. The nav list is rebuilt right away, so a page registered by
        // another mod appears in the sidebar without reopening the menu.
        if (page == null) return;
        Stack.Register(page);
        page.Collapsed = Config.ReadCollapsed(page.Id);
        RebuildNav();
        Log.Info("[MenuKit] 注册页面 " + page.Id);
    }

    /// <summary>Pushes a page onto the stack (this is what an entry points at when clicked).</summary>
    public void GoTo(MenuKitPage page)
    {
        // The dropdown is closed first, so a dropdown from the previous page cannot stay open over
        // the new one.
        if (page == null) { Log.Warn("[MenuKit] GoTo null"); return; }
        MenuKitWidgets.CloseDropdown();
        Stack.Push(page);
        // Highlight the page briefly.
        page.HighlightUntil = Time.realtimeSinceStartup + 3f;
        Log.Info("[MenuKit] GoTo " + page.Id);
    }

    /// <summary>Switches to a top-level destination, clearing any drill-down history.</summary>
    public void Navigate(MenuKitPage page)
    {
        // Pops back to the root and then pushes the target unless it is the root. For example,
        // [home, settings, mods] navigating to about becomes [home, about], and navigating to home
        // leaves [home].
        if (page == null) return;
        MenuKitWidgets.CloseDropdown();
        while (Stack.Count > 1) Stack.Pop();
        if (Stack.Top != page) Stack.Push(page);
    }

    /// <summary>Remembers a setting change for the recent-changes view.</summary>
    public void NoteChange(string key)
    {
        // Move-to-front list: noting "a" with the list at [b, a, c] gives [a, b, c]. An eleventh
        // distinct key drops the oldest one.
        if (string.IsNullOrEmpty(key)) return;
        _recent.Remove(key);
        _recent.Insert(0, key);
        if (_recent.Count > 10) _recent.RemoveAt(_recent.Count - 1);
    }

    /// <summary>Opens one mod's own settings page, switching to the full window if the quick panel is showing.</summary>
    internal void OpenModConfig(ModConfigCatalog.ModItem mod, string query = null)
    {
        // A fresh ModSettingsPage is built on every call, and the query is handed to it through
        // PendingQuery.
        if (mod == null) return;
        var page = new ModSettingsPage(this, mod);
        page.PendingQuery = query;
        if (!IsOpen) OpenWindow(false);
        // Forces Main mode even when the quick panel was open, then replaces any drill-down
        // history with [root, mod page].
        Mode = WindowMode.Main;
        MenuKitWidgets.CloseDropdown();
        while (Stack.Count > 1) Stack.Pop();
        Stack.Push(page);
        page.HighlightUntil = Time.realtimeSinceStartup + 2f;
    }

    // ---------------------------------------------------------------- update

    private void Update()
    {
        // Nothing runs until Initialize has bound Config.
        if (Config == null) return;
        // While a key-capture is pending, anything else would steal the keypress.
        if (_captureCallback != null) { CaptureKey(); return; }
        // Hotkeys are read when the menu is closed, or when no text field has focus, so typing
        // into a field never toggles windows.
        if (!IsOpen || (!_searchFocus && !MenuKitWidgets.IsTextFocus))
        {
            if (WasKeyPressed(MenuKey))
            {
                // The menu key closes only the main window; when the quick panel is open, it
                // switches to the main window instead. The quick key behaves the same way in
                // reverse.
                if (IsOpen && !IsQuick) Close();
                else OpenWindow(false);
                return;
            }
            else if (WasKeyPressed(QuickKey))
            {
                if (IsOpen && IsQuick) Close();
                else OpenWindow(true);
                return;
            }
        }

        if (!IsOpen) return;

        // Escape is handled in priority order: close an open dropdown or modal, close the quick
        // panel, clear a focused search box, clear a non-empty search, let the page handle it
        // through OnBack, pop one page, and finally close the window.
        Keyboard kb = Keyboard.current;
        if (kb != null && kb.escapeKey.wasPressedThisFrame)
        {
            if (MenuKitWidgets.IsDropdownOpen || MenuKitWidgets.IsModalOpen)
            {
                MenuKitWidgets.CloseDropdown();
                MenuKitWidgets.CloseModal();
            }
            else if (IsQuick)
            {
                Close();
            }
            else if (_searchFocus)
            {
                // ESC in the search box clears it and gives focus back.
                _search = "";
                _clearSearchFocus = true;
            }
            else if (!string.IsNullOrEmpty(_search))
            {
                _search = "";
            }
            else if (Stack.Top == null || !Stack.Top.OnBack())
            {
                if (Stack.Count > 1) Stack.Pop();
                else Close();
            }
        }

        // The page is ticked with the unscaled delta, so it keeps animating under a paused
        // timeScale. Exceptions are logged so that one faulty page does not stop the hotkey loop
        // on later frames.
        try
        {
            MenuKitPage page = IsQuick ? _quickPage : Stack.Top;
            if (page != null) page.Update(Time.unscaledDeltaTime);
        }
        catch (System.Exception ex)
        {
            LogWarn("page update: " + ex.Message);
        }
    }

    /// <summary>
    /// Mouse3 and Mouse4 map to the mouse back and forward buttons. Every other KeyCode is matched
    /// to an Input System Key with the same enum name, ignoring case, and codes with no matching
    /// name never count as pressed.
    /// </summary>
    private bool WasKeyPressed(KeyCode key)
    {
        if (key == KeyCode.None) return false;
        if (key == KeyCode.Mouse3 || key == KeyCode.Mouse4)
        {
            Mouse mouse = Mouse.current;
            if (mouse == null) return false;
            return key == KeyCode.Mouse3 ? mouse.backButton.wasPressedThisFrame : mouse.forwardButton.wasPressedThisFrame;
        }
        if (!System.Enum.TryParse<Key>(key.ToString(), true, out Key mapped) || mapped == Key.None) return false;
        return Keyboard.current != null && Keyboard.current[mapped].wasPressedThisFrame;
    }

    /// <summary>
    /// Runs after all Update calls of the frame, so the unlocked, visible cursor set here is the
    /// state left at the end of each frame while the menu is open. The lock is set again after the
    /// CursorManager call, so that call's side effects do not change the final state.
    /// </summary>
    private void LateUpdate()
    {
        if (!IsOpen) return;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        try
        {
            if (CursorManager.instance != null) CursorManager.instance.Unlock(999999f);
        }
        catch { }
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        EnsureInputBlock();
    }

    /// <summary>Checks every frame that the player action map is still disabled, swapping back if not.</summary>
    private void EnsureInputBlock()
    {
        // Skipped unless OpenWindow blocked input, and skipped in the main menu. Reflection reads
        // the non-public "inputSystemActions" field, then its Player property, then that map's
        // "enabled" flag; if the map is enabled again, UI inputs are switched back on. Any failure
        // along the chain is swallowed and simply leaves the map as it is.
        if (!_inputBlocked || InputManager.instance == null || SemiFunc.IsMainMenu()) return;
        try
        {
            if (_inputActionsField == null)
                _inputActionsField = typeof(InputManager).GetField("inputSystemActions",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (_inputActionsField == null) return;
            object actions = _inputActionsField.GetValue(InputManager.instance);
            if (actions == null) return;
            if (_playerMapProperty == null)
                _playerMapProperty = actions.GetType().GetProperty("Player",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            object player = _playerMapProperty?.GetValue(actions);
            if (player == null) return;
            PropertyInfo enabled = player.GetType().GetProperty("enabled",
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (enabled != null && (bool)enabled.GetValue(player))
                InputManager.instance.SwitchToUIInputs();
        }
        catch { }
    }

    private void OnApplicationFocus(bool focus)
    {
        // Returning to the app can reapply a cursor lock, so the free cursor is restored on
        // regaining focus.
        if (IsOpen && focus) { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }
    }

    /// <summary>
    /// A scene load closes the window without OnHide, clears the search and pops the stack to its
    /// root, so the next open starts clean.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (IsOpen) Close(sceneChange: true);
        _search = "";
        _searchFocus = false;
        MenuKitWidgets.CloseDropdown();
        Stack.PopToRoot();
    }

    private void OnDestroy()
    {
        // sceneLoaded is a static event, so the handler is removed here to stop it from calling
        // into a destroyed component.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        if (IsOpen) Close(sceneChange: true);
        _instance = null;
    }

    // ---------------------------------------------------------------- open / close

    public void OpenWindow(bool quick)
    {
        // Reopening the same mode does nothing. Switching modes on an open window skips the block
        // below, so the cursor state saved at the first open is kept.
        if (IsOpen && IsQuick == quick) return;
        if (!IsOpen)
        {
            IsOpen = true;
            _cursorSaved = true;
            _savedLock = Cursor.lockState;
            _savedVisible = Cursor.visible;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            try
            {
                // Input is blocked only outside the main menu and only when BlockGameInput is
                // enabled; failures are logged and the menu still opens.
                if (!SemiFunc.IsMainMenu() && Config.BlockGameInput.Value && InputManager.instance != null)
                {
                    InputManager.instance.SwitchToUIInputs();
                    _inputBlocked = true;
                }
            }
            catch (System.Exception ex)
            {
                LogWarn("block input: " + ex.Message);
            }
            try
            {
                // The long duration keeps the CursorManager unlock in effect while the window
                // stays open; LateUpdate repeats the call every frame.
                if (CursorManager.instance != null) CursorManager.instance.Unlock(999999f);
                if (MenuCursor.instance != null) MenuCursor.instance.Show();
            }
            catch { }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        Mode = quick ? WindowMode.Quick : WindowMode.Main;
        MenuKitWidgets.CloseDropdown();
        if (!quick)
        {
            // The last page is restored only in Main mode and only when RememberPage is set, by
            // pushing it on top of the current stack; otherwise the window opens at the root page.
            if (Config.RememberPage.Value)
            {
                // Restore the last page shown.
                MenuKitPage page = Stack.Find(_lastPageId);
                if (page != null && Stack.Top != page) Stack.Push(page);
            }
            else Stack.PopToRoot();
            Stack.Top?.OnShow();
        }
        else
        {
            _quickPage.OnShow();
        }
        Log.Info("[MenuKit] 打开 " + (quick ? "快速面板" : "主面板"));
    }

    /// <param name="sceneChange">Set when closing because the scene is being torn down:
    /// OnHide is not sent.</param>
    public void Close(bool sceneChange = false)
    {
        // IsOpen is cleared first, so LateUpdate and OnGUI stop forcing the cursor before it is
        // restored below.
        if (!IsOpen) return;
        IsOpen = false;
        _search = "";
        _searchFocus = false;
        MenuKitWidgets.CloseDropdown();
        MenuKitWidgets.CloseModal();
        try
        {
            // During a scene teardown, the pages are not sent OnHide.
            if (!sceneChange)
            {
                if (IsQuick) _quickPage?.OnHide();
                else Stack.Top?.OnHide();
            }
            // Player inputs are restored only if this window blocked them, and never in the main
            // menu.
            if (_inputBlocked && InputManager.instance != null && !SemiFunc.IsMainMenu())
                InputManager.instance.SwitchToPlayerInputs();
        }
        catch (System.Exception ex)
        {
            LogWarn("restore input: " + ex.Message);
        }
        _inputBlocked = false;
        try
        {
            // The very short duration hands cursor control back to the CursorManager almost
            // immediately.
            if (CursorManager.instance != null && !SemiFunc.IsMainMenu()) CursorManager.instance.Unlock(0.01f);
        }
        catch { }
        // Restores the lock and visibility saved at open. If none were saved, it falls back to a
        // locked, hidden cursor.
        Cursor.lockState = _cursorSaved ? _savedLock : CursorLockMode.Locked;
        Cursor.visible = _cursorSaved && _savedVisible;
        Log.Info("[MenuKit] 关闭");
    }

    // ---------------------------------------------------------------- appearance

    public void SetTheme(MenuThemeId id)
    {
        // Persists the theme name, then rebuilds styles right away instead of waiting for
        // EnsureStyles.
        Config.Theme.Value = id.ToString();
        _theme = id;
        RebuildStyles();
    }

    public void CycleTheme()
    {
        // Steps through the theme enum by index and wraps around, so the last theme goes back to
        // index 0.
        int next = ((int)_theme + 1) % System.Enum.GetValues(typeof(MenuThemeId)).Length;
        SetTheme((MenuThemeId)next);
        MenuKitWidgets.Toast(MenuKitLoc.T("menu.theme") + "：" + MenuKitLoc.T(MenuThemes.Get(_theme).NameKey), 3f);
    }

    public void SetCollapsed(MenuKitPage page, bool collapsed)
    {
        if (page == null) return;
        page.Collapsed = collapsed;
        // Written per page id, so it is read back by the ReadCollapsed calls at registration.
        Config.WriteCollapsed(page.Id, collapsed);
    }

    public void SetLanguage(string lang)
    {
        // MenuKitLoc.Language is stored rather than the argument, so the saved value is whatever
        // the loc layer applied. The nav list is rebuilt because page titles come from loc keys.
        MenuKitLoc.SetLanguage(lang);
        Config.Language.Value = MenuKitLoc.Language;
        RebuildNav();
    }

    public void SetScale(float scale)
    {
        // Only the user factor is clamped here; the screen-height factor is applied in
        // RebuildStyles.
        Config.UiScale.Value = Mathf.Clamp(scale, 0.75f, 2.0f);
        RebuildStyles();
    }

    // ---------------------------------------------------------------- key capture

    /// <summary>Next pressed key (or mouse side button) goes to the callback instead of
    /// the game. Esc cancels.</summary>
    public void BeginCapture(System.Action<KeyCode> callback)
    {
        // While the callback is set, Update does no hotkey or Escape handling and only calls
        // CaptureKey.
        _captureCallback = callback;
    }

    /// <summary>
    /// With no keyboard present, it returns early and the capture stays pending, so mouse buttons
    /// are not checked either.
    /// </summary>
    private void CaptureKey()
    {
        if (Keyboard.current == null) return;
        // Escape cancels the capture instead of being captured, so Escape can never be bound this
        // way.
        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            _captureCallback = null;
            MenuKitWidgets.Toast(MenuKitLoc.T("menu.cancel"), 3f);
            return;
        }
        foreach (UnityEngine.InputSystem.Controls.KeyControl keyControl in Keyboard.current.allKeys)
        {
            if (keyControl == null || !keyControl.wasPressedThisFrame) continue;
            // The first key this frame whose control name parses as a KeyCode, ignoring case,
            // wins. Keys whose names do not parse are skipped, and the capture stays pending.
            if (System.Enum.TryParse<KeyCode>(keyControl.name, true, out KeyCode mapped))
            {
                _captureCallback(mapped);
                _captureCallback = null;
                return;
            }
        }
        Mouse mouse = Mouse.current;
        if (mouse != null)
        {
            if (mouse.backButton.wasPressedThisFrame)
            {
                // The back and forward buttons map to Mouse3 and Mouse4, matching the way
                // WasKeyPressed reads them.
                _captureCallback(KeyCode.Mouse3);
                _captureCallback = null;
                return;
            }
            if (mouse.forwardButton.wasPressedThisFrame)
            {
                _captureCallback(KeyCode.Mouse4);
                _captureCallback = null;
            }
        }
    }

    /// <summary>
    /// Recomputes the scale with the Initialize formula and pushes styles and scale into the static
    /// MenuKitWidgets state shared by all widgets. It then records the theme and scale key that
    /// EnsureStyles compares against.
    /// </summary>
    private void RebuildStyles()
    {
        _scale = Mathf.Clamp(Config.UiScale.Value, 0.75f, 2.0f) * (Screen.height / 1080f);
        _scale = Mathf.Clamp(_scale, 0.75f, 2.6f);
        Styles = MenuKitStyles.Get(_theme, _scale);
        MenuKitWidgets.Styles = Styles;
        MenuKitWidgets.Scale = _scale;
        _themeKey = _theme + "_" + _scale;
    }

    /// <summary>
    /// Called on every OnGUI, so a resolution change also rebuilds the styles. For example, going
    /// from 1080 to 1440 rows at UiScale 1 moves the scale from 1 to 1.333, which changes the key.
    /// </summary>
    private void EnsureStyles()
    {
        float s = Mathf.Clamp(Config.UiScale.Value, 0.75f, 2.0f) * (Screen.height / 1080f);
        s = Mathf.Clamp(s, 0.75f, 2.6f);
        if (_theme + "_" + s != _themeKey || Styles == null) RebuildStyles();
    }

    // ---------------------------------------------------------------- rendering

    private void OnGUI()
    {
        // OnGUI runs several times per frame, once per IMGUI event. Any exception is logged, and
        // the skin is not restored in that case.
        if (!IsOpen || Config == null) return;
        try
        {
            EnsureStyles();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            // The menu skin is the base everything is drawn on.
            GUISkin previous = GUI.skin;
            GUI.skin = Styles.Skin;
            // IMGUI gives a click to the first control drawn under it, so the window's controls are
            // switched off while the dropdown or modal drawn after them is open.
            GUI.enabled = !MenuKitWidgets.IsDropdownOpen && !MenuKitWidgets.IsModalOpen;

            if (IsQuick)
            {
                DrawQuickWindow();
            }
            else
            {
                Rect full = ToScreenRect(_baseWindow, MinMainW, MinMainH);
                // Dark wash over the scene; only the theme backdrop's alpha is used.
                Color backdrop = Styles.Theme.Backdrop;
                // Fills the whole screen with black at the theme backdrop's alpha; the quick panel
                // uses 55% of that alpha.
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), MenuKitStyles.Rounded(
                    2, new Color(0, 0, 0, backdrop.a)));
                DrawMainWindow(full);
            }
            GUI.enabled = true;

            // Dropdown, toasts and modal are drawn after the window, so they appear on top of it.
            MenuKitWidgets.DrawDropdownOverlay();
            // Toast width is min(560 * scale, screen width - 120); at scale 1 on a 1920-wide
            // screen, that is 560.
            MenuKitWidgets.DrawToasts(Mathf.Min(560f * _scale, Screen.width - 120f));
            MenuKitWidgets.DrawModal();
            GUI.skin = previous;
        }
        catch (System.Exception ex)
        {
            LogWarn("OnGUI: " + ex);
        }
    }

    /// <summary>MinW/minH are at scale 1; the window never shrinks below 80% of them.</summary>
    private Rect ToScreenRect(Rect baseRect, float minW, float minH)
    {
        // Scales the base rect, caps it to the screen minus 8 pixels, then floors it at 80% of the
        // scaled minimum, and finally clamps the position so the window stays on-screen. For
        // example, 1060x700 at scale 1.5 on a 1280x720 screen becomes 1272x712, and x is clamped
        // to 0..8. The floor comes after the cap, so on very small screens the floor wins.
        float s = _scale;
        Rect r = new Rect(baseRect.x * s, baseRect.y * s, baseRect.width * s, baseRect.height * s);
        r.width = Mathf.Min(r.width, Screen.width - 8f);
        r.height = Mathf.Min(r.height, Screen.height - 8f);
        r.width = Mathf.Max(r.width, minW * s * 0.8f);
        r.height = Mathf.Max(r.height, minH * s * 0.8f);
        r.x = Mathf.Clamp(r.x, 0, Mathf.Max(0, Screen.width - r.width));
        r.y = Mathf.Clamp(r.y, 0, Mathf.Max(0, Screen.height - r.height));
        return r;
    }

    private void DrawMainWindow(Rect win)
    {
        float s = _scale;
        Event e = Event.current;
        bool glass = Styles.Theme.Glass;

        if (glass)
        {
            // Shadow under the window, drawn slightly below and faded.
            GUI.DrawTexture(new Rect(win.x, win.y + 7 * s, win.width, win.height),
                MenuKitStyles.Rounded(Mathf.RoundToInt(18 * s), new Color(0f, 0f, 0f, 0.42f)));
        }
        PanelBg(win, 12, Styles.Theme.Panel);

        // --- top bar (drag handle) ---
        Rect bar = new Rect(win.x, win.y, win.width, TopBarH * s);
        PanelBg(bar, 12, Styles.Theme.TopBar);
        GUI.DrawTexture(new Rect(win.x, win.y + TopBarH * s - 1f, win.width, 1f), MenuKitStyles.Rounded(1, Styles.Theme.Border));
        GUI.DrawTexture(new Rect(win.x + 18 * s, win.y + 17 * s, 3 * s, 20 * s), MenuKitStyles.Rounded(2, Styles.Theme.Accent));
        GUI.Label(new Rect(win.x + 28 * s, win.y + 7 * s, 320 * s, 26 * s), "MenuKit", Styles.TopTitle);
        GUI.Label(new Rect(win.x + 28 * s, win.y + 30 * s, 320 * s, 18 * s), MenuKitLoc.T("menu.subtitle", MenuKey), Styles.Caption);

        // The top-bar controls are laid out right to left: close, then theme, then the search box
        // to the left of the theme button.
        float buttonSize = 28 * s;
        Rect closeRect = new Rect(win.xMax - 16 * s - buttonSize, win.y + 13 * s, buttonSize, buttonSize);
        if (GUI.Button(closeRect, "×", Styles.IconButton)) Close();
        Rect themeRect = new Rect(closeRect.x - buttonSize - 6 * s, closeRect.y, buttonSize, buttonSize);
        if (GUI.Button(themeRect, "◎", Styles.IconButton)) CycleTheme();

        // The search box takes 30% of the window width, kept between 180 and 360 scaled units.
        float searchW = Mathf.Clamp(win.width * 0.30f, 180 * s, 360 * s);
        _searchFieldRect = new Rect(themeRect.x - searchW - 10 * s, win.y + Pad * s, searchW, 30 * s);
        GUI.SetNextControlName("mk_search");
        string previousSearch = _search ?? "";
        // Input is limited to 120 characters.
        _search = GUI.TextField(_searchFieldRect, previousSearch, 120, Styles.TextField);
        if (string.IsNullOrEmpty(_search) && !_searchFocus)
        {
            GUI.Label(new Rect(_searchFieldRect.x + 9 * s, _searchFieldRect.y, _searchFieldRect.width - 16 * s, _searchFieldRect.height),
                MenuKitLoc.T("menu.search"), Styles.Caption);
        }
        // Focus is read after the field is drawn, so it reflects this pass and Update sees it on
        // the next frame.
        _searchFocus = GUI.GetNameOfFocusedControl() == "mk_search";
        // A focus release requested from Update is applied here, during the draw pass.
        if (_clearSearchFocus) { GUI.FocusControl(null); _clearSearchFocus = false; _searchFocus = false; }
        // Any edit resets the search cache to null, so the next RefreshSearch rebuilds the hits.
        if (!string.Equals(previousSearch, _search ?? "", System.StringComparison.Ordinal)) { _search = _search ?? ""; _lastSearchText = null; }

        // --- drag handling (on the top bar, excluding its buttons) ---
        Rect dragArea = new Rect(win.x, win.y, win.width - (searchW + 100 * s), TopBarH * s);
        if (e.type == EventType.MouseDown && e.button == 0 && dragArea.Contains(e.mousePosition))
        {
            _dragging = true;
            // The offset is kept in screen pixels. Each drag step converts the new corner back to
            // base units by dividing by s, and clamps it so the unscaled window stays within the
            // screen.
            _dragOffset = e.mousePosition - new Vector2(win.x, win.y);
        }
        else if (e.type == EventType.MouseDrag && _dragging)
        {
            _baseWindow.x = Mathf.Clamp((e.mousePosition.x - _dragOffset.x) / s, 0, Mathf.Max(0, Screen.width / s - _baseWindow.width));
            _baseWindow.y = Mathf.Clamp((e.mousePosition.y - _dragOffset.y) / s, 0, Mathf.Max(0, Screen.height / s - _baseWindow.height));
        }
        else if (e.type == EventType.MouseUp && _dragging)
        {
            _dragging = false;
            // Position is saved only on mouse-up, not on every drag event.
            Config.WriteWindow(_baseWindow);
        }

        // --- sidebar ---
        Rect side = new Rect(win.x, win.y + TopBarH * s, SidebarW * s, win.height - TopBarH * s - StatusH * s);
        PanelBg(side, 2, Styles.Theme.Sidebar);
        GUI.DrawTexture(new Rect(side.xMax - 1f, side.y, 1f, side.height), MenuKitStyles.Rounded(1, Styles.Theme.Border));
        DrawSidebar(win, side);

        // --- content ---
        Rect content = new Rect(side.xMax + Pad * s, side.y + Pad * s, win.xMax - side.xMax - Pad * 2 * s, side.height - Pad * 2 * s);
        PanelBg(content, 10, Styles.Theme.Card);
        Rect inner = new Rect(content.x + 14 * s, content.y + Pad * s, content.width - 28 * s, content.height - Pad * 2 * s);

        // The back arrow and breadcrumb appear only when the stack has more than one page, and
        // they take 30 scaled units from the content.
        if (Stack.Count > 1)
        {
            Rect crumb = new Rect(inner.x, inner.y, inner.width, 24 * s);
            if (GUI.Button(new Rect(crumb.x, crumb.y, 28 * s, crumb.height), "←", Styles.IconButton)) Stack.Pop();
            GUI.Label(new Rect(crumb.x + 34 * s, crumb.y, crumb.width - 40 * s, crumb.height), Stack.Breadcrumb(), Styles.Caption);
            inner.y += 30 * s;
            inner.height -= 30 * s;
        }
        // The search hits are drawn over the page after it, so the page takes no input while they show.
        bool enabled = GUI.enabled;
        GUI.enabled = enabled && string.IsNullOrEmpty(_search);
        DrawPage(Stack.Top, inner);
        GUI.enabled = enabled;

        DrawStatusBar(win);

        // --- resize grip (bottom-right) ---
        Rect grip = new Rect(win.xMax - 18 * s, win.yMax - 18 * s, 18 * s, 18 * s);
        GUI.Label(grip, "◢", Styles.Caption);
        if (e.type == EventType.MouseDown && e.button == 0 && grip.Contains(e.mousePosition))
        {
            _resizing = true;
            _resizeStart = e.mousePosition;
            // The base rect is captured at press time, so the size follows the total mouse travel
            // and errors do not build up across drag events.
            _resizeRect = _baseWindow;
        }
        else if (e.type == EventType.MouseDrag && _resizing)
        {
            Vector2 d = (e.mousePosition - _resizeStart) / s;
            // Width is clamped between the minimum and the room left from the window's x to the
            // screen edge. At scale 1, x 430 on a 1920 screen allows widths from 880 to 1490.
            _baseWindow.width = Mathf.Clamp(_resizeRect.width + d.x, MinMainW, Mathf.Max(MinMainW, Screen.width / s - _baseWindow.x));
            _baseWindow.height = Mathf.Clamp(_resizeRect.height + d.y, MinMainH, Mathf.Max(MinMainH, Screen.height / s - _baseWindow.y));
        }
        else if (e.type == EventType.MouseUp && _resizing)
        {
            _resizing = false;
            Config.WriteWindow(_baseWindow);
        }

        // The search dropdown is drawn last, at a higher depth, so nothing draws over it.
        DrawSearchResults();
    }

    private void DrawSidebar(Rect win, Rect side)
    {
        float s = _scale;
        float y = side.y + 14 * s;
        GUI.Label(new Rect(side.x + 18 * s, y, side.width - 24 * s, 16 * s), MenuKitLoc.T("menu.nav"), Styles.Caption);
        y += 20 * s;
        // Iterates over a copy, because Navigate fires Stack.Changed, which rebuilds _nav during
        // the loop.
        foreach (MenuKitPage page in new List<MenuKitPage>(_nav))
        {
            bool active = IsNavActive(page);
            if (MenuKitWidgets.NavButton(new Rect(side.x + 10 * s, y, side.width - 20 * s, 34 * s), page.NavGlyph, MenuKitLoc.T(page.TitleKey), active))
                Navigate(page);
            y += 38 * s;
        }

        // The theme button and the key hint are pinned 66 scaled units above the sidebar bottom.
        float bottom = side.yMax - 66 * s;
        if (GUI.Button(new Rect(side.x + 10 * s, bottom, side.width - 20 * s, 30 * s),
            "◎  " + MenuKitLoc.T(MenuThemes.Get(_theme).NameKey), Styles.Button)) CycleTheme();
        GUI.Label(new Rect(side.x + Pad * s, bottom + 34 * s, side.width - 20 * s, 24 * s),
            MenuKey + " " + MenuKitLoc.T("menu.shortMenu") + "  ·  " + QuickKey + " " + MenuKitLoc.T("menu.shortQuick"), Styles.Caption);
    }

    /// <summary>
    /// A nav entry is lit when any page on the stack has a NavId equal to its Id, so drill-down
    /// pages keep their parent's entry highlighted.
    /// </summary>
    private bool IsNavActive(MenuKitPage page)
    {
        if (page == null) return false;
        for (int i = 0; i < Stack.Pages.Count; ++i)
        {
            MenuKitPage p = Stack.Pages[i];
            if (p != null && p.NavId == page.Id) return true;
        }
        return false;
    }

    private void DrawPage(MenuKitPage page, Rect inner)
    {
        // An empty stack shows only a title instead of throwing.
        if (page == null) { GUI.Label(inner, "MenuKit", Styles.Title); return; }
        try
        {
            // Pages that scroll themselves get the raw rect and a zero widget scroll.
            if (page.DrawOwnScroll)
            {
                MenuKitWidgets.SetView(inner, Vector2.zero);
                page.Draw(inner);
                return;
            }
            // Other pages draw into a fixed tall view: the larger of the visible height and 3200
            // scaled units, minus 16 pixels of width for the scrollbar.
            float height = Mathf.Max(inner.height, 3200f * _scale);
            Rect view = new Rect(0, 0, inner.width - 16f, height);
            Rect savedRect = MenuKitWidgets.ViewRect;
            Vector2 savedScroll = MenuKitWidgets.ViewScroll;
            // The widget view is set before and after BeginScrollView, so widgets see the scroll
            // value returned for this pass. The outer view state is restored afterwards.
            MenuKitWidgets.SetView(inner, page.Scroll);
            page.Scroll = GUI.BeginScrollView(inner, page.Scroll, view);
            MenuKitWidgets.SetView(inner, page.Scroll);
            page.Draw(new Rect(0, 0, view.width, view.height));
            GUI.EndScrollView();
            MenuKitWidgets.ViewRect = savedRect;
            MenuKitWidgets.ViewScroll = savedScroll;
        }
        catch (System.Exception ex)
        {
            LogWarn("page '" + page.Id + "': " + ex);
            // A failing page is logged and replaced by an error line, so the rest of the window
            // still draws.
            GUI.Label(new Rect(inner.x, inner.y, inner.width, 28 * _scale), MenuKitLoc.T("menu.error") + ": " + ex.Message, Styles.Muted);
        }
    }

    private void PanelBg(Rect r, int baseRadius, Color fallback)
    {
        // Uses the theme's glass style when one is provided, otherwise a rounded texture in the
        // fallback colour.
        GUIStyle g = Styles.GlassStyleFor(Mathf.RoundToInt(baseRadius * _scale), fallback);
        if (g != null) GUI.Box(r, GUIContent.none, g);
        else GUI.DrawTexture(r, MenuKitStyles.Rounded(baseRadius, fallback));
    }

    private void DrawStatusBar(Rect win)
    {
        float s = _scale;
        Rect r = new Rect(win.x, win.yMax - StatusH * s, win.width, StatusH * s);
        PanelBg(r, 10, Styles.Theme.StatusBar);
        GUI.DrawTexture(new Rect(r.x, r.y, r.width, 1f), MenuKitStyles.Rounded(1, Styles.Theme.Border));

        // Shows the mod count, total entry count and favorites count taken from the cached catalog
        // and MenuFavorites.
        string left = MenuKitLoc.T("menu.status.mods") + " " + ModConfigCatalog.ModsCached.Count
            + "   ·   " + MenuKitLoc.T("menu.status.entries") + " " + ModConfigCatalog.TotalEntries
            + "   ·   " + MenuKitLoc.T("menu.status.fav") + " " + MenuFavorites.Count;
        GUI.Label(new Rect(r.x + 16 * s, r.y, r.width * 0.6f, r.height), left, Styles.Caption);
        GUI.Label(new Rect(r.xMax - 44 * s - r.width * 0.4f, r.y, r.width * 0.4f, r.height), MenuKitLoc.T("menu.status.hint", MenuKey, QuickKey), Styles.CaptionRight);
    }

    /// <summary>Matches shown under the search box, drawn on top of everything so nothing obscures them.</summary>
    private void DrawSearchResults()
    {
        // Draws nothing while the search text is empty.
        if (string.IsNullOrEmpty(_search)) return;
        RefreshSearch();
        float s = _scale;
        float x = _searchFieldRect.x;
        float w = _searchFieldRect.width;
        float y = _searchFieldRect.yMax + 4 * s;
        float rowH = 28 * s;
        if (_searchHits.Count == 0)
        {
            Rect empty = new Rect(x, y, w, rowH);
            GUI.DrawTexture(empty, MenuKitStyles.Rounded(8, Styles.Theme.PanelAlt));
            GUI.Label(new Rect(empty.x + 10 * s, empty.y, empty.width - 20 * s, empty.height), MenuKitLoc.T("menu.search.empty"), Styles.Caption);
            return;
        }
        // The box is as tall as the hits need: at scale 1, 8 hits give 8 * 29 + 6 = 238 pixels. If
        // it would run past the bottom, it is moved up but never above y 8.
        float totalH = _searchHits.Count * (rowH + 1f) + 6 * s;
        if (y + totalH > Screen.height - 8) y = Mathf.Max(8f, Screen.height - totalH - 8f);
        Rect box = new Rect(x, y, w, totalH);
        GUI.DrawTexture(box, MenuKitStyles.Rounded(8, Styles.Theme.PanelAlt));
        GUI.depth = -1;
        float rowY = box.y + 3 * s;
        for (int i = 0; i < _searchHits.Count; ++i)
        {
            MenuSearchEntry hit = _searchHits[i];
            Rect row = new Rect(box.x + 3 * s, rowY, box.width - 6 * s, rowH);
            // The path follows the title inside a rich-text color tag.
            string label = hit.Title + "   <color=#88888880>" + hit.Path + "</color>";
            if (GUI.Button(row, label, Styles.NavItem))
            {
                // Runs the hit's action first, then clears the search and focus so the dropdown
                // closes on the next pass.
                if (hit.Go != null) hit.Go();
                _search = "";
                _searchFocus = false;
                GUI.FocusControl(null);
            }
            rowY += rowH + 1f;
        }
        GUI.depth = 0;
    }

    /// <summary>Builds matches over registered pages and config entries only, no page drawing.</summary>
    private void RefreshSearch()
    {
        string query = _search ?? "";
        if (query == _lastSearchText) return;
        _lastSearchText = query;
        _searchHits.Clear();
        if (query.Length == 0) return;
        // Matching is a case-insensitive substring test.
        string lower = query.ToLowerInvariant();
        foreach (MenuKitPage page in Stack.All)
        {
            try
            {
                // Pages are searched first, by Title or Path. A page whose SearchEntries throws is
                // skipped, and the hit list stops at 8.
                foreach (MenuSearchEntry hit in page.SearchEntries())
                {
                    if (hit == null) continue;
                    if (!(hit.Title ?? "").ToLowerInvariant().Contains(lower)
                        && !(hit.Path ?? "").ToLowerInvariant().Contains(lower)) continue;
                    _searchHits.Add(hit);
                    if (_searchHits.Count >= 8) return;
                }
            }
            catch { }
        }
        // Mod config entries fill the remaining slots, matched on the ModText display key, the raw
        // key or the section.
        if (_searchHits.Count >= 8) return;
        List<ModConfigCatalog.ModItem> mods = ModConfigCatalog.ModsCached;
        for (int i = 0; i < mods.Count; ++i)
        {
            ModConfigCatalog.ModItem mod = mods[i];
            var entries = mod.Entries;
            for (int j = 0; j < entries.Count; ++j)
            {
                ConfigDefinition def = entries[j].Key;
                string name = ModText.Key(mod.Guid, def.Section, def.Key);
                bool matches = name.ToLowerInvariant().Contains(lower)
                    || def.Key.ToLowerInvariant().Contains(lower)
                    || def.Section.ToLowerInvariant().Contains(lower);
                if (!matches) continue;
                _searchHits.Add(new MenuSearchEntry(name, mod.DisplayName + " / " + ModText.Section(mod.Guid, def.Section), delegate
                {
                    OpenModConfig(mod, def.Key);
                }));
                if (_searchHits.Count >= 8) return;
            }
        }
    }

    /// <summary>Compact floating panel that hosts the quick page.</summary>
    private void DrawQuickWindow()
    {
        // Uses the same scaling, drag and resize rules as the main window, applied to _quickWindow
        // and saved with WriteQuickRect.
        float s = _scale;
        Event e = Event.current;
        Rect win = ToScreenRect(_quickWindow, MinQuickW, MinQuickH);
        Color backdrop = Styles.Theme.Backdrop;
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), MenuKitStyles.Rounded(2, new Color(0, 0, 0, backdrop.a * 0.55f)));
        if (Styles.Theme.Glass)
        {
            GUI.DrawTexture(new Rect(win.x, win.y + 6 * s, win.width, win.height),
                MenuKitStyles.Rounded(Mathf.RoundToInt(18 * s), new Color(0f, 0f, 0f, 0.42f)));
        }
        PanelBg(win, 12, Styles.Theme.Panel);

        Rect bar = new Rect(win.x, win.y, win.width, 46 * s);
        PanelBg(bar, 12, Styles.Theme.TopBar);
        GUI.DrawTexture(new Rect(win.x, bar.yMax - 1f, win.width, 1f), MenuKitStyles.Rounded(1, Styles.Theme.Border));
        GUI.DrawTexture(new Rect(win.x + 16 * s, win.y + 15 * s, 3 * s, 18 * s), MenuKitStyles.Rounded(2, Styles.Theme.Accent));
        GUI.Label(new Rect(win.x + 26 * s, win.y + 6 * s, win.width - 80 * s, 24 * s), MenuKitLoc.T("menu.quick"), Styles.TopTitle);
        GUI.Label(new Rect(win.x + 26 * s, win.y + 26 * s, win.width - 80 * s, 16 * s), MenuKitLoc.T("menu.quick.subtitle", QuickKey), Styles.Caption);
        if (GUI.Button(new Rect(win.xMax - 40 * s, win.y + 9 * s, 28 * s, 28 * s), "×", Styles.IconButton)) Close();

        // Content height is the window minus the 46 bar, one pad and the 34 footer; the page is
        // drawn with no scroll view.
        Rect inner = new Rect(win.x + 14 * s, bar.yMax + Pad * s, win.width - 28 * s, win.height - 46 * s - Pad * s - 34 * s);
        MenuKitWidgets.SetView(inner, Vector2.zero);
        try { _quickPage?.Draw(inner); }
        catch (System.Exception ex) { LogWarn("quick page: " + ex.Message); GUI.Label(inner, MenuKitLoc.T("menu.error"), Styles.Muted); }

        GUI.Label(new Rect(win.x + 14 * s, win.yMax - 34 * s, win.width - 28 * s, 24 * s),
            QuickKey + " " + MenuKitLoc.T("menu.quick.close") + "   ·   " + MenuKey + " " + MenuKitLoc.T("menu.quick.full"), Styles.Caption);
        // Calling OpenWindow(false) while already open only switches the mode, so the saved cursor
        // state is kept.
        if (GUI.Button(new Rect(win.xMax - 132 * s, win.yMax - 38 * s, 118 * s, 28 * s), MenuKitLoc.T("menu.quick.openFull"), Styles.Button))
            OpenWindow(false);

        // The whole 46-unit bar acts as the drag handle.
        if (e.type == EventType.MouseDown && e.button == 0 && bar.Contains(e.mousePosition))
        {
            _dragging = true;
            _dragOffset = e.mousePosition - new Vector2(win.x, win.y);
        }
        else if (e.type == EventType.MouseDrag && _dragging)
        {
            _quickWindow.x = Mathf.Clamp((e.mousePosition.x - _dragOffset.x) / s, 0, Mathf.Max(0, Screen.width / s - _quickWindow.width));
            _quickWindow.y = Mathf.Clamp((e.mousePosition.y - _dragOffset.y) / s, 0, Mathf.Max(0, Screen.height / s - _quickWindow.height));
        }
        else if (e.type == EventType.MouseUp && _dragging)
        {
            _dragging = false;
            Config.WriteQuickRect(_quickWindow);
        }

        Rect grip = new Rect(win.xMax - 18 * s, win.yMax - 18 * s, 18 * s, 18 * s);
        GUI.Label(grip, "◢", Styles.Caption);
        if (e.type == EventType.MouseDown && e.button == 0 && grip.Contains(e.mousePosition))
        {
            // As in the main window, the rect is captured at press time, so the size follows the
            // total mouse travel.
            _resizing = true; _resizeStart = e.mousePosition; _resizeRect = _quickWindow;
        }
        else if (e.type == EventType.MouseDrag && _resizing)
        {
            Vector2 d = (e.mousePosition - _resizeStart) / s;
            _quickWindow.width = Mathf.Clamp(_resizeRect.width + d.x, MinQuickW, Mathf.Max(MinQuickW, Screen.width / s - _quickWindow.x));
            _quickWindow.height = Mathf.Clamp(_resizeRect.height + d.y, MinQuickH, Mathf.Max(MinQuickH, Screen.height / s - _quickWindow.y));
        }
        else if (e.type == EventType.MouseUp && _resizing)
        {
            _resizing = false;
            Config.WriteQuickRect(_quickWindow);
        }
    }
}
