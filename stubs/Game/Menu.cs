/*
 * Stand-in for the game's menu-side classes: the main-menu test, the cursor manager that locks
 * the cursor in a level unless unlocked for a while, the menu cursor, the input manager with its
 * player and UI action maps, and the game's own public-room list page. The scene the host loads
 * decides main menu or level.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SemiFunc
{
    public const string MainMenuScene = "Main Menu";
    public static bool IsMainMenu() => SceneManager.GetActiveScene().name == MainMenuScene;
}

public class CursorManager : MonoBehaviour
{
    public static CursorManager instance;
    public float unlockTimer;

    private void Awake() => instance = this;

    public void Unlock(float time) => unlockTimer = time;

    private void Update()
    {
        if (unlockTimer > 0f) unlockTimer -= Time.deltaTime;
        bool free = unlockTimer > 0f || SemiFunc.IsMainMenu();
        Cursor.lockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = free;
    }
}

public class MenuCursor : MonoBehaviour
{
    public static MenuCursor instance;
    public bool shown;
    private void Awake() => instance = this;
    public void Show() => shown = true;
}

/// <summary>One action map: enabled or not.</summary>
public class InputActionMap
{
    public bool enabled { get; private set; } = true;
    public void Enable() => enabled = true;
    public void Disable() => enabled = false;
}

public class InputSystemActions
{
    public InputActionMap Player { get; } = new InputActionMap();
    public InputActionMap UI { get; } = new InputActionMap();
}

public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    private InputSystemActions inputSystemActions = new InputSystemActions();

    private void Awake() => instance = this;

    public bool PlayerInputEnabled => inputSystemActions.Player.enabled;

    public void SwitchToUIInputs() { inputSystemActions.Player.Disable(); inputSystemActions.UI.Enable(); }
    public void SwitchToPlayerInputs() { inputSystemActions.UI.Disable(); inputSystemActions.Player.Enable(); }
}

/// <summary>The game's own server-list page: opened from the main menu, it connects, joins the
/// lobby and keeps the room list Photon sends it.</summary>
public class MenuPageServerList : MonoBehaviourPunCallbacks
{
    public List<RoomInfo> roomList = new List<RoomInfo>();

    public void Open()
    {
        PhotonNetwork.OfflineMode = false;
        if (PhotonNetwork.NetworkClientState == ClientState.ConnectedToMasterServer) PhotonNetwork.JoinLobby();
        else PhotonNetwork.ConnectUsingSettings();
    }

    public override void OnConnectedToMaster() => PhotonNetwork.JoinLobby();

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        this.roomList = new List<RoomInfo>(roomList);
    }
}
