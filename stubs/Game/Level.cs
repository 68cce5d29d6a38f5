/*
 * Stand-in for the game's level-scene classes that the mod finds by reflection, named from its
 * candidate lists: players with a health component, extraction points, the object placer with its
 * item/valuable/enemy/decor prefabs and a spawn method, the round's money, the run's completed
 * levels, the level (with its map), shop and arena managers, and the audio manager. Plain state;
 * each method does the plain thing its name says to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
    public int health = 100;
    public int maxHealth = 100;
    public bool isDead;
    public bool godMode;
}

public class PlayerController : MonoBehaviour
{
    public string playerName = "";
    public int playerId;
    public bool isLocalPlayer;
    public bool isHost;
    public PlayerHealth playerHealth;

    /// <summary>The player's state as its health component holds it.</summary>
    public bool isDead => playerHealth.isDead;
    public bool godMode { get => playerHealth.godMode; set => playerHealth.godMode = value; }

    public void Heal() => playerHealth.health = playerHealth.maxHealth;
    public void Kill() { playerHealth.health = 0; playerHealth.isDead = true; }
    public void Revive() { playerHealth.isDead = false; playerHealth.health = playerHealth.maxHealth; }
}

public class ExtractionPoint : MonoBehaviour
{
    public bool isActive;
    public bool isCompleted;
    public void Activate() => isActive = true;
    public void Complete() { isActive = false; isCompleted = true; }
}

/// <summary>Holds the level's prefabs (inactive objects) and places copies of them.</summary>
public class ObjectPlacer : MonoBehaviour
{
    public List<GameObject> items = new List<GameObject>();
    public List<GameObject> valuables = new List<GameObject>();
    public List<GameObject> enemies = new List<GameObject>();
    public List<GameObject> decor = new List<GameObject>();

    public GameObject Spawn(GameObject prefab, Vector3 position) => Instantiate(prefab, position, Quaternion.identity);
}

public class RoundManager : MonoBehaviour
{
    public int money;
}

public class RunManager : MonoBehaviour
{
    public static RunManager Instance { get; private set; }
    public int levelsCompleted;
    private void Awake() => Instance = this;
}

public class LevelManager : MonoBehaviour
{
    public int levelIndex;
    public bool mapRevealed;
    public void ChangeLevel(int index) => levelIndex = index;
    public void RevealMap() => mapRevealed = true;
}

public class Shop : MonoBehaviour
{
    public int shopIndex;
    public float priceMultiplier = 1f;
    public void ChangeShop(int index) => shopIndex = index;
}

public class ArenaManager : MonoBehaviour
{
    public int arenaIndex;
    public void ChangeArena(int index) => arenaIndex = index;
}

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }
    /// <summary>The sounds played, for the host's state print.</summary>
    public List<string> played = new List<string>();
    private void Awake() => Instance = this;
    public void PlaySound(string sound) => played.Add(sound);
}
