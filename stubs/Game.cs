// Stand-in for the game's own classes, with the members the mod uses: state lives in plain fields
// and the methods do what their names say to it. MainScene builds the scene a round is played in.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public static bool PhaseEndSequenceRunning;
    public static int LastEmberFeedback;

    public FireBehavior fireBehavior;
    public List<PhysicalSpawner> physicalSpawners = new List<PhysicalSpawner>();
    public float embers;
    public int roundNumber;
    public bool roundActive;
    public bool inCutscene;
    public bool cometFuelUnlocked;
    public bool finaleRound;
    public bool rainStarted;
    public bool timerPaused;
    public float cometSpawnProbability;
    public float cometSpawnInterval;
    public int cometFireballCount;
    public int fireworkRecursionLevel;
    public int fireworkChildCount;
    private WalletFeedback totalAmountUpdatedFeedback = new WalletFeedback();

    public float CurrentRoundTimer { get; set; }
    public bool IsFinaleRound => finaleRound;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (roundActive && !timerPaused) CurrentRoundTimer = System.Math.Max(0f, CurrentRoundTimer - Time.deltaTime);
    }

    public bool CanStartRound() => !roundActive;
    public int GetRoundNumber() => roundNumber;
    public bool IsInActiveCutscene() => inCutscene;
    public bool IsCometFuelUnlocked() => cometFuelUnlocked;
    public float GetCurrentEmbers() => embers;

    /// <summary>Refused when the player can't pay; a negative amount pays the player.</summary>
    public bool SpendEmbers(float amount)
    {
        if (amount > embers) return false;
        embers -= amount;
        return true;
    }

    public static void SpawnEmberFeedback(Vector3 position, Quaternion rotation, int amount, Transform parent)
    {
        LastEmberFeedback = amount;
    }

    /// <summary>The storm begins: the fire goes into its rain transition.</summary>
    public void TriggerRainStart()
    {
        rainStarted = true;
        fireBehavior.rainingTransition = true;
    }
}

public class WalletFeedback
{
    public int plays;

    public void PlayFeedbacks()
    {
        plays++;
    }
}

public class FireBehavior : MonoBehaviour
{
    public float fuel;
    /// <summary>Fuel burnt per second.</summary>
    public float burnRate;
    public bool rainingTransition;
    public Transform firePositionTransform;

    public float CurrentFuel => fuel;
    public bool IsFireDead => fuel <= 0f;

    private void Update()
    {
        if (!IsFireDead) AddFuel(-burnRate * Time.deltaTime);
    }

    public bool IsRainingTransition() => rainingTransition;

    public void AddFuel(float amount)
    {
        fuel = System.Math.Max(0f, fuel + amount);
    }

    /// <summary>Level 1 needs nothing, level 2 needs 100, level 3 300, level 4 600 and so on.</summary>
    public float GetFuelRequiredForLevel(int level) => 50f * level * (level - 1);

    public int GetFireLevel()
    {
        int level = 1;
        while (GetFuelRequiredForLevel(level + 1) <= fuel) level++;
        return level;
    }

    public float GetDecimalFireLevel()
    {
        int level = GetFireLevel();
        float here = GetFuelRequiredForLevel(level);
        return level + (fuel - here) / (GetFuelRequiredForLevel(level + 1) - here);
    }
}

public class CursorBehavior : MonoBehaviour
{
    public float detectionRadius;
    public bool clickToFlickMode;

    public Camera ActiveCamera => Camera.main;

    public float GetDetectionRadius() => detectionRadius;

    public void SetDetectionRadius(float radius)
    {
        detectionRadius = radius;
    }
}

public class CultistManager : MonoBehaviour
{
    public static CultistManager Instance;

    public List<GameObject> placedCultists = new List<GameObject>();
    public float moveSpeed;

    private void Awake()
    {
        Instance = this;
    }
}

/// <summary>The in-game escape menu: Escape opens and closes it.</summary>
public class SettingsMenu : MonoBehaviour
{
    private bool paused;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) paused = !paused;
    }
}

public class UpgradeNode
{
    public enum FlammableType
    {
        WOOD,
        COAL,
        FIREWORK
    }

    public enum UpgradeNodeType
    {
        FuelBoost,
        CursorFlick
    }

    public UpgradeNodeType upgradeNodeType;
}

public class ProgressionManager : MonoBehaviour
{
    public Dictionary<UpgradeNode.FlammableType, List<UpgradeNode>> purchased =
        new Dictionary<UpgradeNode.FlammableType, List<UpgradeNode>>();

    public List<UpgradeNode> GetPurchasedNodesForType(UpgradeNode.FlammableType type)
    {
        return purchased.TryGetValue(type, out var nodes) ? nodes : null;
    }
}

public class PhysicalSpawner : MonoBehaviour
{
    public UpgradeNode.FlammableType flammableType;
    public bool isDisabled;
    public int burstSize = 3;

    public UpgradeNode.FlammableType GetFlammableType() => flammableType;

    /// <summary>Drops a burst of flammables where the spawner stands.</summary>
    public void TriggerBurst()
    {
        for (int i = 0; i < burstSize; i++)
        {
            var item = new GameObject(flammableType + " flammable");
            item.transform.position = transform.position;
            item.AddComponent<Rigidbody2D>();
            item.AddComponent<Flammable>();
        }
    }

    /// <summary>A burnt spawner stops working.</summary>
    public void GetDamagedInFire()
    {
        isDisabled = true;
    }
}

public class Flammable : MonoBehaviour
{
    public bool isCarried;
    public bool isPlayerInteracting;
    public bool markedForDestruction;
}

public static class GravityManager
{
    private static Vector2 fallbackGravity = new Vector2(0f, -9.81f);

    public static bool UsingCustomGravity;

    public static void SetFallbackGravity(Vector2 gravity)
    {
        fallbackGravity = gravity;
    }
}

public static class GameInput
{
    public static Vector2 ScreenPosition = new Vector2(960f, 540f);
}

public static class NumberFormatter
{
    public static string FormatCost(float value) => value.ToString("N0", CultureInfo.InvariantCulture);
}

/// <summary>Loads the scene a round is played in, with round 1 under way.</summary>
public static class MainScene
{
    public static void Load()
    {
        SceneManager.LoadScene("MainScene");
        Time.timeScale = 1f;
        GameManager.PhaseEndSequenceRunning = false;
        GravityManager.UsingCustomGravity = false;
        GravityManager.SetFallbackGravity(new Vector2(0f, -9.81f));
        Physics2D.gravity = new Vector2(0f, -9.81f);

        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
        var fire = new GameObject("Fire").AddComponent<FireBehavior>();
        fire.fuel = 250f;
        fire.burnRate = 1f;
        fire.firePositionTransform = fire.transform;

        var game = new GameObject("GameManager").AddComponent<GameManager>();
        game.fireBehavior = fire;
        game.embers = 400f;
        game.roundNumber = 1;
        game.roundActive = true;
        game.cometFuelUnlocked = true;
        game.CurrentRoundTimer = 600f;
        game.cometSpawnProbability = 0.2f;
        game.cometSpawnInterval = 8f;
        game.cometFireballCount = 2;
        game.fireworkRecursionLevel = 2;
        game.fireworkChildCount = 4;
        foreach (var type in new[] { UpgradeNode.FlammableType.WOOD, UpgradeNode.FlammableType.COAL, UpgradeNode.FlammableType.FIREWORK })
        {
            var spawner = new GameObject(type + " spawner").AddComponent<PhysicalSpawner>();
            spawner.flammableType = type;
            game.physicalSpawners.Add(spawner);
        }

        new GameObject("Cursor").AddComponent<CursorBehavior>().detectionRadius = 2f;
        var cult = new GameObject("Cult").AddComponent<CultistManager>();
        cult.moveSpeed = 4f;
        for (int i = 0; i < 5; i++) cult.placedCultists.Add(new GameObject("Cultist " + i));
        new GameObject("Settings").AddComponent<SettingsMenu>();
        new GameObject("Progression").AddComponent<ProgressionManager>();
    }
}
