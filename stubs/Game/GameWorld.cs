/*
 * Stand-in for the game's scene setup, for the host: the managers that live across scenes, and
 * the main menu and level scenes with their objects.
 */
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

    public static void LoadLevel() => SceneManager.LoadScene(LevelScene, EnsureManagers);

    /// <summary>Opens the game's own server-list page in the main menu.</summary>
    public static MenuPageServerList OpenServerList()
    {
        var page = Object.FindObjectOfType<MenuPageServerList>() ?? new GameObject("Server List").AddComponent<MenuPageServerList>();
        page.Open();
        return page;
    }
}
