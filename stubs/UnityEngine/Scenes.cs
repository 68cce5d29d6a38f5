/*
 * Stand-in for Unity's scene manager: one active scene at a time. Loading a scene destroys every
 * object that was not kept with DontDestroyOnLoad, lets the loader build the new scene's objects,
 * then fires sceneLoaded.
 */
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int handle { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => handle != 0;
    }

    public static class SceneManager
    {
        static Scene _active = new Scene { name = "", handle = 1 };
        internal static int ActiveHandle => _active.handle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;

        /// <summary>Replaces the active scene; <paramref name="build"/> creates its objects
        /// before sceneLoaded is fired.</summary>
        public static void LoadScene(string name, Action build = null)
        {
            foreach (var go in GameObject.Live.ToList().Where(g => !g.persistent)) go.DestroyNow();
            _active = new Scene { name = name, handle = _active.handle + 1, buildIndex = _active.buildIndex + 1 };
            build?.Invoke();
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
    }
}
