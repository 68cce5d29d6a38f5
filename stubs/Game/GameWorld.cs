/*
 * Stand-in for the game's scene setup, for the host: the managers that live across scenes, and
 * the main menu and level scenes with their objects; players appear in the level as the host adds
 * them (the first is the local one), and join the Photon room when the local client is in one.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameWorld
{
    public const string LevelScene = "Level";

    static void EnsureManagers()
    {
        if (InputManager.instance) return;
        Photon.Pun.PhotonNetwork.PhotonServerSettings = new Photon.Pun.ServerSettings { AppSettings = { AppIdRealtime = "game-app" } };
        var go = new GameObject("Game Managers");
        Object.DontDestroyOnLoad(go);
        go.AddComponent<InputManager>();
        go.AddComponent<CursorManager>();
        go.AddComponent<MenuCursor>();
    }

    public static void LoadMenu() => SceneManager.LoadScene(SemiFunc.MainMenuScene, EnsureManagers);

    public static void LoadLevel() => SceneManager.LoadScene(LevelScene, BuildLevel);

    static void BuildLevel()
    {
        EnsureManagers();
        var level = new GameObject("Level");
        level.AddComponent<LevelManager>();
        level.AddComponent<RunManager>();
        level.AddComponent<RoundManager>();
        level.AddComponent<Shop>();
        level.AddComponent<ArenaManager>();
        level.AddComponent<AudioManager>();
        new GameObject("Truck").transform.position = new Vector3(0f, 0f, -20f);
        new GameObject("Extraction Point A").AddComponent<ExtractionPoint>().transform.position = new Vector3(30f, 0f, 10f);
        new GameObject("Extraction Point B").AddComponent<ExtractionPoint>().transform.position = new Vector3(-30f, 0f, 40f);
        var placer = new GameObject("Object Placer").AddComponent<ObjectPlacer>();
        placer.items = Prefabs("Health Pack", "Grenade", "Flashlight");
        placer.valuables = Prefabs("Gold Vase", "Diamond");
        placer.enemies = Prefabs("Huntsman", "Headman");
        placer.decor = Prefabs("Barrel", "Plant");
    }

    /// <summary>Prefabs are kept inactive, so only their copies are in the scene.</summary>
    static List<GameObject> Prefabs(params string[] names)
    {
        var list = new List<GameObject>();
        foreach (var name in names)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            list.Add(go);
        }
        return list;
    }

    /// <summary>A player appears in the level, 3 m to the side of the one before.</summary>
    public static PlayerController AddPlayer(string name, int health, int maxHealth, bool dead)
    {
        int n = Object.FindObjectsOfType<PlayerController>().Length;
        var go = new GameObject(name);
        go.transform.position = new Vector3(n * 3f, 0f, 0f);
        var hp = go.AddComponent<PlayerHealth>();
        hp.health = health;
        hp.maxHealth = maxHealth;
        hp.isDead = dead;
        var pc = go.AddComponent<PlayerController>();
        pc.playerName = name;
        pc.playerId = n + 1;
        pc.isLocalPlayer = n == 0;
        pc.isHost = n == 0 && PhotonNetwork.IsMasterClient;
        pc.playerHealth = hp;
        if (PhotonNetwork.InRoom)
        {
            if (n == 0) PhotonNetwork.LocalPlayer.NickName = name;
            else PhotonNetwork.AddRoomPlayer(name);
        }
        return pc;
    }

    /// <summary>Opens the game's own server-list page in the main menu.</summary>
    public static MenuPageServerList OpenServerList()
    {
        var page = Object.FindObjectOfType<MenuPageServerList>() ?? new GameObject("Server List").AddComponent<MenuPageServerList>();
        page.Open();
        return page;
    }
}
