/*
 * Keeps a copy of the configured panel hotkey, refreshes it from the config on every check, and
 * reports whether the key was first pressed in the current frame on the Input System keyboard.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RepoManagerMod.Core
{
    internal sealed class HotkeyManager
    {
        private readonly PluginConfig _config;

        private KeyCode _cachedKey;

        public KeyCode CurrentKey => _cachedKey;

        public HotkeyManager(PluginConfig config)
        {
            _config = config;
            _cachedKey = config.PanelHotkey.Value;
        }

        public void PollConfig()
        {
            if (_cachedKey != _config.PanelHotkey.Value)
            {
                _cachedKey = _config.PanelHotkey.Value;
            }
        }

        public bool ConsumeToggleKey()
        {
            PollConfig();
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return false;
            }
            // The KeyCode is mapped to an Input System Key by enum name, ignoring case. For
            // example, KeyCode.F1 maps to Key.F1, and a name with no matching Key makes the method
            // return false.
            if (!System.Enum.TryParse<Key>(_cachedKey.ToString(), ignoreCase: true, out var key) || key == Key.None)
            {
                return false;
            }
            return keyboard[key].wasPressedThisFrame;
        }
    }
}
