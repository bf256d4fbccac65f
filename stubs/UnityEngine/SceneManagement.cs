// Stand-in for the Unity engine API: UnityEngine.SceneManagement (scenes are built by the host's registered builders) and UnityEngine.Networking.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>Host hook: the code that builds the named scene's objects, run when it loads.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>At the end of the frame (at once outside a frame): destroys what DontDestroyOnLoad does not keep, then builds the scene.</summary>
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}
