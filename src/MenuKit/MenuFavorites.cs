/*
 * Keeps favourite keys in memory as an ordered list plus a set, and mirrors them into one bound
 * string config entry joined by the Record character. Bind attaches the entry and loads it. Toggle
 * and Remove change both collections, rewrite the whole string and then raise Changed. Before
 * Bind, changes stay in memory only, because Save returns when no entry is bound.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;

namespace RepoManagerMod.MenuKit
{
    /// <summary>
    /// 收藏键的统一处理：收藏写进 ConfigFile 的一个字符串条目，和其他 BepInEx 配置一样跟随
    /// 配置文件保存；键格式固定为 <c>mod guid + ␟ + section + ␟ + key</c>，两个 UI
    /// 都用同一份解析逻辑，避免配置侧和快速操作侧对键的拼接方式不一致。
    /// </summary>
    public static class MenuFavorites
    {
        public const char Sep = '\u241F';
        private const char Record = '\u241E';
        /// <summary>
        /// Keys gives display order and Set answers lookups. Every change updates both, so they
        /// hold the same strings.
        /// </summary>
        private static readonly List<string> Keys = new List<string>();
        private static readonly HashSet<string> Set = new HashSet<string>();
        private static ConfigEntry<string> _store;

        public static IReadOnlyList<string> All { get { return Keys; } }
        public static int Count { get { return Keys.Count; } }
        public static event Action Changed;

        public static void Bind(ConfigEntry<string> entry)
        {
            _store = entry;
            Reload();
        }

        /// <summary>
        /// Empty parts and repeats are dropped, keeping the first: stored a, b, a, empty, c loads
        /// as a, b, c. Changed is not raised here.
        /// </summary>
        public static void Reload()
        {
            Keys.Clear();
            Set.Clear();
            if (_store == null || string.IsNullOrEmpty(_store.Value)) return;
            var parts = _store.Value.Split(Record);
            for (int i = 0; i < parts.Length; i++)
            {
                if (!string.IsNullOrEmpty(parts[i]) && !Set.Contains(parts[i]))
                {
                    Keys.Add(parts[i]);
                    Set.Add(parts[i]);
                }
            }
        }

        public static string MakeKey(string guid, string section, string key)
        {
            return guid + Sep + section + Sep + key;
        }

        public static bool Split(string full, out string guid, out string section, out string key)
        {
            guid = section = key = null;
            if (string.IsNullOrEmpty(full)) return false;
            var parts = full.Split(Sep);
            // A part containing Sep yields more than three pieces and is rejected. MakeKey("g",
            // "s", "k") splits back into g, s and k.
            if (parts.Length != 3) return false;
            guid = parts[0];
            section = parts[1];
            key = parts[2];
            return true;
        }

        public static bool Contains(string key)
        {
            return !string.IsNullOrEmpty(key) && Set.Contains(key);
        }

        /// <summary>
        /// Returns true when added and false when removed. The string is saved before Changed is
        /// raised.
        /// </summary>
        public static bool Toggle(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            bool added;
            if (Set.Remove(key))
            {
                Keys.Remove(key);
                added = false;
            }
            else
            {
                Set.Add(key);
                Keys.Add(key);
                added = true;
            }
            Save();
            if (Changed != null) Changed();
            return added;
        }

        public static void Remove(string key)
        {
            // An empty or absent key does nothing: there is no save and no event.
            if (string.IsNullOrEmpty(key) || !Set.Remove(key)) return;
            Keys.Remove(key);
            Save();
            if (Changed != null) Changed();
        }

        private static void Save()
        {
            if (_store == null) return;
            var sb = new StringBuilder();
            for (int i = 0; i < Keys.Count; i++)
            {
                if (i > 0) sb.Append(Record);
                sb.Append(Keys[i]);
            }
            _store.Value = sb.ToString();
        }
    }
}
