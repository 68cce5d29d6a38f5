/*
 * The host: does what BepInEx and the game do for the mod, and no more. It picks a config folder,
 * loads the plug-ins through the Chainloader stand-in, loads the main-menu scene, then runs frames
 * and carries out one command a line (see README.md). The tests drive the same class in-process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RepoManagerHost
{
    /// <summary>
    /// Each instance clears the BepInEx plug-in registry and resets Photon before loading, so
    /// plug-ins and network state from an earlier Host in the same process do not carry over.
    /// </summary>
    public sealed class Host
    {
        public string Root { get; }

        /// <summary>Starts the game: plug-ins from the folder <paramref name="root"/>, then the main menu.</summary>
        public Host(string root)
        {
            // GetFullPath resolves a relative root against the current directory once, so the
            // config folder stays put if the working directory changes later.
            Root = Path.GetFullPath(root);
            // PluginConfig reads Paths.ConfigPath when it is constructed, so this has to be set
            // first; any PluginConfig made while the plug-ins load then already sees this folder.
            Paths.ConfigPath = Path.Combine(Root, "BepInEx", "config");
            Chainloader.PluginInfos.Clear();
            PhotonNetwork.Reset();
            Chainloader.Load(typeof(RepoManagerMod.Plugin));
            Chainloader.Load(typeof(StarLinkLateJoin.LateJoinPlugin));
            GameWorld.LoadMenu();
            // One frame runs after the menu loads, so the first command meets a menu that has
            // already gone through a frame.
            PlayerLoop.Frame();
        }

        /// <summary>Quits the game: every object is destroyed.</summary>
        public void Quit() => PlayerLoop.Shutdown();

        public static void Frames(int n) { for (int i = 0; i < n; i++) PlayerLoop.Frame(); }

        /// <summary>Carries out one command line and returns what it prints.</summary>
        public string Run(string line)
        {
            // The line is split into at most two parts, the command word and the rest of the line;
            // the rest is trimmed two lines down.
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # give empty output, which Main does not print,
            // so scripts can carry comments.
            if (parts.Length == 0 || parts[0].StartsWith("#")) return "";
            // Only the command is lower-cased, so "KEY F8" works like "key F8"; the argument keeps
            // its case for text search and key names.
            string cmd = parts[0].ToLowerInvariant(), arg = parts.Length > 1 ? parts[1].Trim() : "";
            var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (cmd)
            {
                case "frames": Frames(int.Parse(arg)); return "";
                // Seconds become whole frames, rounded up so that at least the asked time passes:
                // with a frame time of 0.02, "wait 0.05" gives ceil(2.5) = 3 frames.
                case "wait": Frames((int)Math.Ceiling(float.Parse(arg, CultureInfo.InvariantCulture) / PlayerLoop.FrameTime)); return "";
                case "key":
                    if (!Keyboard.Press(arg)) return "error: unknown key " + arg;
                    Frames(1); return "";
                case "click":
                    {
                        // An optional " @N" suffix picks the Nth match: "click Save @2" splits at
                        // the last " @" into the text "Save" and n = 2.
                        int n = 1, at = arg.LastIndexOf(" @", StringComparison.Ordinal);
                        // TryParse writes 0 when the suffix is not a number, so n is set back to 1
                        // and the whole argument, "@" included, stays the search text.
                        if (at >= 0 && int.TryParse(arg.Substring(at + 2), out n)) arg = arg.Substring(0, at);
                        else n = 1;
                        var hit = Find(arg, n);
                        if (hit == null) return "error: no text '" + arg + "' on screen";
                        GUIRecorder.Click(hit.Value.Rect.center); Frames(1); return "";
                    }
                case "clickat":
                    GUIRecorder.Click(new Vector2(F(words[0]), F(words[1]))); Frames(1); return "";
                case "drag":
                    // drag X1 Y1 X2 Y2 presses at the first point, then moves and releases at the
                    // second, all before a single frame.
                    GUIRecorder.MouseDown(new Vector2(F(words[0]), F(words[1])));
                    GUIRecorder.MouseDrag(new Vector2(F(words[2]), F(words[3])));
                    GUIRecorder.MouseUp(new Vector2(F(words[2]), F(words[3]))); Frames(1); return "";
                case "scroll":
                    {
                        // The last word is the scroll amount and everything before it is the text;
                        // with only one word, sp is -1 and the error is returned.
                        int sp = arg.LastIndexOf(' ');
                        var hit = sp > 0 ? Find(arg.Substring(0, sp), 1) : null;
                        if (hit == null) return "error: no text '" + arg + "' on screen";
                        GUIRecorder.Scroll(hit.Value.Rect.center, F(arg.Substring(sp + 1))); Frames(1); return "";
                    }
                case "type":
                    // Each character goes in as its own key-down event with no key code, all of
                    // them before the single frame runs.
                    foreach (char c in arg) GUIRecorder.KeyDown(KeyCode.None, c);
                    Frames(1); return "";
                case "screen":
                    // No frame runs here, so the listing shows the texts of the frame drawn last,
                    // one per line.
                    return string.Join("\n", GUIRecorder.LastFrame.Select(t => t.ToString()));
                case "load":
                    if (arg == "menu") GameWorld.LoadMenu();
                    else if (arg == "level") GameWorld.LoadLevel();
                    else return "error: load menu | load level";
                    Frames(1); return "";
                case "player":
                    if (words.Length < 3 || !int.TryParse(words[1], out int health) || !int.TryParse(words[2], out int max)) return "error: player NAME HEALTH MAX [dead]";
                    // Unity's bool conversion of an Object is false when none is found, so players
                    // can only be added once a level scene is loaded.
                    if (!UnityEngine.Object.FindObjectOfType<LevelManager>()) return "error: no level loaded (load level)";
                    GameWorld.AddPlayer(words[0], health, max, words.Contains("dead")); Frames(1); return "";
                case "room":
                    // room NAME PLAYERS MAX [closed] [hidden] adds an entry to
                    // PhotonNetwork.LobbyRooms that is open and visible unless those words appear;
                    // no frame runs.
                    PhotonNetwork.LobbyRooms.Add(new RoomInfo(words[0], int.Parse(words[1]), int.Parse(words[2]), !words.Contains("closed"), !words.Contains("hidden")));
                    return "";
                case "lobby":
                    if (!Enum.TryParse(arg, true, out ServerMode mode)) return "error: lobby answer | silent | refuse";
                    PhotonNetwork.Server = mode; return "";
                case "gamelist":
                    GameWorld.OpenServerList(); Frames(1); return "";
                case "host": PhotonNetwork.SetRole(true, true); return "";
                case "client": PhotonNetwork.SetRole(true, false); return "";
                case "offline": PhotonNetwork.SetRole(false, true); return "";
                case "plugin":
                    if (words.Length != 1) return "error: plugin GUID";
                    // plugin GUID builds a plug-in type that carries just that GUID and loads it
                    // the same way as the two plug-ins loaded at start.
                    Chainloader.Load(BarePlugin(arg)); Frames(1); return "";
                case "state": return State();
                default: return "error: unknown command " + cmd;
            }
        }

        /// <summary>A plug-in type with nothing but its GUID, made at run time.</summary>
        static Type BarePlugin(string guid)
        {
            // Every call makes a new run-only dynamic assembly named after the GUID, even when the
            // same GUID was used before.
            var asm = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Plugin_" + guid), AssemblyBuilderAccess.Run);
            var type = asm.DefineDynamicModule("Plugin").DefineType("BarePlugin", TypeAttributes.Public | TypeAttributes.Sealed, typeof(BaseUnityPlugin));
            // The GUID serves as both the GUID and the name, with version 1.0.0, passed in that
            // order to the first public constructor of BepInPlugin.
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(BepInPlugin).GetConstructors()[0], new object[] { guid, guid, "1.0.0" }));
            type.DefineDefaultConstructor(MethodAttributes.Public);
            return type.CreateType();
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static DrawnText? Find(string text, int n)
        {
            // A text that is exactly TEXT is taken before one that only contains it.
            var hits = GUIRecorder.LastFrame.Where(t => t.Text == text).ToList();
            if (hits.Count == 0) hits = GUIRecorder.LastFrame.Where(t => t.Text.Contains(text, StringComparison.Ordinal)).ToList();
            return n >= 1 && n <= hits.Count ? hits[n - 1] : null;
        }

        /// <summary>
        /// The scene, cursor, input, Photon and clipboard lines are always written; the level lines
        /// only while a LevelManager exists. The clipboard line has no trailing newline.
        /// </summary>
        static string State()
        {
            var sb = new StringBuilder();
            sb.Append("scene: ").Append(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name).Append('\n');
            sb.Append("cursor: ").Append(Cursor.lockState).Append(Cursor.visible ? " visible" : " hidden").Append('\n');
            sb.Append("player input: ").Append(InputManager.instance != null && InputManager.instance.PlayerInputEnabled ? "on" : "off").Append('\n');
            sb.Append("photon: ").Append(PhotonNetwork.NetworkClientState).Append(PhotonNetwork.OfflineMode ? " offline" : "")
              .Append(PhotonNetwork.InRoom ? " in room " + PhotonNetwork.CurrentRoom.Name : "").Append(PhotonNetwork.IsMasterClient ? " master" : "").Append('\n');
            if (PhotonNetwork.InRoom) sb.Append("room players: ").Append(string.Join(", ", PhotonNetwork.PlayerList.Select(p => p.ToString()))).Append('\n');
            foreach (var e in PhotonNetwork.SentEvents) sb.Append("event: ").Append(e).Append('\n');
            var level = UnityEngine.Object.FindObjectOfType<LevelManager>();
            if (level)
            {
                foreach (var p in UnityEngine.Object.FindObjectsOfType<PlayerController>())
                    sb.Append("player: ").Append(p.playerName).Append(' ').Append(p.playerHealth.health).Append('/').Append(p.playerHealth.maxHealth)
                      .Append(p.isDead ? " dead" : "").Append(p.godMode ? " god" : "").Append(p.isLocalPlayer ? " local" : "").Append(p.isHost ? " host" : "")
                      .Append(" at ").Append(p.transform.position).Append('\n');
                foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
                    if (t.gameObject.scene.name == GameWorld.LevelScene && !t.GetComponent<PlayerController>())
                        sb.Append("object: ").Append(t.name).Append(" at ").Append(t.position).Append('\n');
                foreach (var x in UnityEngine.Object.FindObjectsOfType<ExtractionPoint>())
                    sb.Append("extraction: ").Append(x.name).Append(x.isCompleted ? " completed" : x.isActive ? " active" : " idle").Append('\n');
                var shop = UnityEngine.Object.FindObjectOfType<Shop>();
                sb.Append("money: ").Append(UnityEngine.Object.FindObjectOfType<RoundManager>().money)
                  .Append(" · levels completed: ").Append(UnityEngine.Object.FindObjectOfType<RunManager>().levelsCompleted)
                  .Append(" · level ").Append(level.levelIndex).Append(" · shop ").Append(shop.shopIndex).Append(" (prices ×").Append(shop.priceMultiplier.ToString(CultureInfo.InvariantCulture)).Append(')')
                  .Append(" · arena ").Append(UnityEngine.Object.FindObjectOfType<ArenaManager>().arenaIndex)
                  .Append(" · map ").Append(level.mapRevealed ? "revealed" : "hidden").Append('\n');
                sb.Append("sounds: ").Append(string.Join(", ", UnityEngine.Object.FindObjectOfType<AudioManager>().played)).Append('\n');
            }
            sb.Append("clipboard: ").Append(GUIUtility.systemCopyBuffer);
            return sb.ToString();
        }
    }

    public static class Program
    {
        /// <summary>
        /// The root is the first argument, or the current directory when there is none; lines are
        /// run until standard input ends, then the host quits and returns exit code 0.
        /// </summary>
        public static int Main(string[] args)
        {
            var host = new Host(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string output = host.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
            }
            host.Quit();
            return 0;
        }
    }
}
