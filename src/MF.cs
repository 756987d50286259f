using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PriroTia
{
    /// <summary>
    /// Safe, scene-level accessors plus a handful of specific game members
    /// reached through reflection (because they are private in the game's code).
    /// Every member is wrapped so a missing piece never throws into the game.
    /// </summary>
    internal static class MF
    {
        /// <summary>
        /// The scene a round is played in.
        /// </summary>
        public const string GAMEPLAY_SCENE = "MainScene";

        // Resolved once on first use.
        private static FieldInfo m_pausedField;
        /// <summary>
        /// The flag keeps the lookup from running again when it found nothing, so a missing field
        /// costs one reflection call in total.
        /// </summary>
        private static bool      m_pausedFieldResolved;

        private static FieldInfo m_walletPulseField;
        private static bool      m_walletPulseResolved;

        private static FieldInfo m_fallbackGravityField;
        private static bool      m_fallbackGravityResolved;

        // ------------------------------------------------------------------
        // GameObject access
        // ------------------------------------------------------------------
        /// <summary>
        /// A destroyed Unity object is turned into a real null here, so callers can use
        /// plain null checks and null-conditional access.
        /// </summary>
        private static T Live<T>(T o) where T : UnityEngine.Object
        {
            // Unity's overloaded null check is true for destroyed objects; returning a real null
            // lets ?. and ?? work on the result.
            return o != null ? o : null;
        }

        public static GameManager Game
        {
            get { return Live(GameManager.Instance); }
        }

        public static FireBehavior Fire
        {
            get { return Live(Game?.fireBehavior); }
        }

        public static CursorBehavior Cursor
        {
            get
            {
                // Searches the whole scene on every access, so callers that need it more than once
                // should keep the result.
                try { return Live(UnityEngine.Object.FindFirstObjectByType<CursorBehavior>()); }
                catch { return null; }
            }
        }

        /// <summary>
        /// The game's cultist manager.
        /// </summary>
        public static CultistManager Cult
        {
            get { return Live(CultistManager.Instance); }
        }

        /// <summary>
        /// Whether the active scene is the one a round is played in.
        /// </summary>
        public static bool InGameplayScene
        {
            get
            {
                try
                {
                    return SceneManager.GetActiveScene().name == GAMEPLAY_SCENE;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True while a round is actually being played, i.e. the game would not start a new one.
        /// </summary>
        public static bool RoundActive
        {
            get
            {
                // A round counts as active only when the game refuses to start a new one.
                try { var g = Game; return g != null && !g.CanStartRound(); }
                catch { return false; }
            }
        }

        /// <summary>Which round is being played, or -1 outside one.</summary>
        public static int RoundNumber
        {
            get { try { return Game?.GetRoundNumber() ?? -1; } catch { return -1; } }
        }

        /// <summary>
        /// True while a cutscene or the end-of-phase sequence is running.
        /// </summary>
        public static bool InCutscene
        {
            get {
                try {
                    var g = Game;
                    if (g == null) return false;
                    // The end-of-phase sequence is a static flag and counts as a cutscene even
                    // outside an active cutscene.
                    return g.IsInActiveCutscene() || GameManager.PhaseEndSequenceRunning;
                } catch { return false; }
            }
        }

        /// <summary>
        /// True while the fire is dead.
        /// </summary>
        public static bool FireDead
        {
            get
            {
                try { return Fire?.IsFireDead ?? false; }
                catch { return false; }
            }
        }

        // ------------------------------------------------------------------
        // Rain
        // ------------------------------------------------------------------

        /// <summary>
        /// True while the fire is in its rain transition.
        /// </summary>
        public static bool RainIncoming
        {
            get
            {
                try { return Fire?.IsRainingTransition() ?? false; }
                catch { return false; }
            }
        }

        /// <summary>
        /// Resolved field metadata for SettingsMenu's private paused flag.
        /// </summary>
        private static FieldInfo PausedField
        {
            get
            {
                if (m_pausedFieldResolved) return m_pausedField;
                // Marked resolved before the lookup, so a lookup that throws is not retried
                // either.
                m_pausedFieldResolved = true;

                try
                {
                    m_pausedField = typeof(SettingsMenu).GetField(
                        "paused",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                }
                catch
                {
                    m_pausedField = null;
                }
                return m_pausedField;
            }
        }

        /// <summary>
        /// Whether the game's in-game escape menu is currently displayed.
        /// </summary>
        public static bool SettingsMenuOpen
        {
            get
            {
                try
                {
                    var field = PausedField;
                    if (field == null) return false;

                    // Only the first SettingsMenu found is read; with none in the scene the menu
                    // counts as closed.
                    var menu = Live(UnityEngine.Object.FindFirstObjectByType<SettingsMenu>());
                    if (menu == null) return false;

                    return (bool)field.GetValue(menu);
                }
                catch
                {
                    return false;
                }
            }
        }

        // ------------------------------------------------------------------
        // Spawners
        // ------------------------------------------------------------------

        /// <summary>
        /// The game's live spawners, optionally only those that are not disabled.
        /// </summary>
        public static List<PhysicalSpawner> Spawners(bool workingOnly = true)
        {
            var list = new List<PhysicalSpawner>();
            try
            {
                var game = Game;
                if (game == null || game.physicalSpawners == null) return list;
                foreach (var s in game.physicalSpawners)
                {
                    var sp = Live(s);
                    if (sp == null) continue;
                    // Disabled spawners are skipped only when workingOnly is true, which is the
                    // default.
                    if (workingOnly && sp.isDisabled) continue;
                    list.Add(sp);
                }
            }
            catch { }
            return list;
        }

        // ------------------------------------------------------------------
        // Progression, comets and fireworks
        // ------------------------------------------------------------------

        /// <summary>
        /// Whether the cursor flick upgrade has been purchased for any flammable type.
        /// </summary>
        public static bool CursorFlickUnlocked
        {
            get
            {
                try
                {
                    var progression = Live(UnityEngine.Object.FindFirstObjectByType<ProgressionManager>());
                    if (progression == null) return false;
                    // Any purchased CursorFlick node of any flammable type unlocks it; the first
                    // match returns at once.
                    foreach (UpgradeNode.FlammableType type in Enum.GetValues(typeof(UpgradeNode.FlammableType)))
                    {
                        var nodes = progression.GetPurchasedNodesForType(type);
                        if (nodes == null) continue;
                        foreach (var node in nodes)
                        {
                            if (node != null && node.upgradeNodeType == UpgradeNode.UpgradeNodeType.CursorFlick) return true;
                        }
                    }
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// Whether comet fuel has been unlocked - see GameManager.IsCometFuelUnlocked.
        /// </summary>
        public static bool CometsUnlocked
        {
            get { try { return Game?.IsCometFuelUnlocked() ?? false; } catch { return false; } }
        }

        /// <summary>
        /// Firework spawners in the round, disabled ones included.
        /// </summary>
        public static int FireworkSpawnerCount
        {
            get
            {
                int count = 0;
                foreach (var s in Spawners(false))
                {
                    // Spawners whose type cannot be read are skipped without stopping the count.
                    try { if (s.GetFlammableType() == UpgradeNode.FlammableType.FIREWORK) count++; } catch { }
                }
                return count;
            }
        }

        // ------------------------------------------------------------------
        // Cultists and embers
        // ------------------------------------------------------------------

        /// <summary>
        /// Cultists currently placed in the round.
        /// </summary>
        public static int CultistCount
        {
            get
            {
                try
                {
                    var c = Cult;
                    if (c == null || c.placedCultists == null) return 0;
                    int n = 0;
                    // Destroyed cultists left in the list are not counted.
                    foreach (var b in c.placedCultists) if (Live(b) != null) n++;
                    return n;
                }
                catch { return 0; }
            }
        }

        /// <summary>
        /// How much fuel lies between the fire's current level and the next one, or 0 where that
        /// cannot be worked out.
        /// </summary>
        public static float FuelPerLevelHere
        {
            get
            {
                try
                {
                    var fire = Fire;
                    if (fire == null) return 0f;
                    // Levels below 1 are read as level 1, so the span is always taken from level 1
                    // or above.
                    int level = Math.Max(1, fire.GetFireLevel());
                    double here = fire.GetFuelRequiredForLevel(level);
                    // Checked, so a level of int.MaxValue throws here and lands in the catch,
                    // giving 0.
                    double next = fire.GetFuelRequiredForLevel(checked(level + 1)) - here;
                    // Example: 100 fuel for level 2 and 250 for level 3 at level 2 gives 150; a
                    // span of zero or less gives 0.
                    return next > 0 ? (float)next : 0f;
                }
                catch { return 0f; }
            }
        }

        /// <summary>
        /// Adds embers to the player by spending a negative amount.
        /// </summary>
        public static bool GrantEmbers(float amount)
        {
            // Zero or negative amounts are refused, so this can never take embers away.
            if (amount <= 0f) return false;
            try
            {
                var g = Game;
                if (g == null) return false;
                // Spending a negative amount is the path used here to add embers.
                return g.SpendEmbers(-amount);
            }
            catch { return false; }
        }

        /// <summary>
        /// Removes up to <paramref name="amount"/> embers, taking no more than the player has.
        /// Returns what was actually taken.
        /// </summary>
        public static float TakeEmbers(float amount)
        {
            if (amount <= 0f) return 0f;
            try
            {
                var g = Game;
                if (g == null) return 0f;
                // Capped at the current balance, e.g. asking for 50 with 30 held takes 30.
                float taken = Math.Min(amount, g.GetCurrentEmbers());
                if (taken <= 0f) return 0f;
                // If the spend is refused, nothing counts as taken.
                return g.SpendEmbers(taken) ? taken : 0f;
            }
            catch { return 0f; }
        }

        // ------------------------------------------------------------------
        // Scene sweeps
        // ------------------------------------------------------------------

        /// <summary>
        /// Live, dynamic flammables lying loose in the round: not carried, not being interacted
        /// with and not marked for destruction.
        /// </summary>
        public static List<Rigidbody2D> LooseFlammables()
        {
            var list = new List<Rigidbody2D>();
            try
            {
                foreach (var f in UnityEngine.Object.FindObjectsByType<Flammable>(FindObjectsSortMode.None))
                {
                    try
                    {
                        if (Live(f) == null) continue;
                        if (f.isCarried || f.isPlayerInteracting || f.markedForDestruction) continue;
                        var rb = Live(f.GetComponent<Rigidbody2D>());
                        if (rb == null || rb.bodyType != RigidbodyType2D.Dynamic) continue;
                        list.Add(rb);
                    }
                    catch { }
                }
            }
            catch { }
            return list;
        }

        // ------------------------------------------------------------------
        // Feedback money
        // ------------------------------------------------------------------

        /// <summary>
        /// Where to put money feedback: the pointer's screen position mapped through the cursor's
        /// active camera (or the main camera), falling back to the fire's position.
        /// </summary>
        public static Vector3 FeedbackPosition
        {
            get
            {
                try
                {
                    var cursor = Cursor;
                    var cam = cursor != null ? cursor.ActiveCamera : Camera.main;
                    if (cam != null)
                    {
                        // The camera's distance along z is used as the depth, so the screen point
                        // lands on the z = 0 plane.
                        Vector3 screen = (Vector3)GameInput.ScreenPosition;
                        screen.z = Math.Abs(cam.transform.position.z);
                        Vector3 world = cam.ScreenToWorldPoint(screen);
                        // z is forced to 0 so the feedback sits on the play plane whatever the
                        // camera returned.
                        return new Vector3(world.x, world.y, 0f);
                    }
                }
                catch { }
                // Reached when no camera is found or the camera path throws.
                try
                {
                    var fire = Fire;
                    if (fire != null)
                    {
                        var t = fire.firePositionTransform;
                        return t != null ? t.position : fire.transform.position;
                    }
                }
                catch { }
                // Last resort when neither the camera nor the fire can be read.
                return Vector3.zero;
            }
        }

        private static FieldInfo WalletPulseField
        {
            get
            {
                if (m_walletPulseResolved) return m_walletPulseField;
                m_walletPulseResolved = true;
                try
                {
                    m_walletPulseField = typeof(GameManager).GetField("totalAmountUpdatedFeedback",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                }
                catch { m_walletPulseField = null; }
                return m_walletPulseField;
            }
        }

        /// <summary>
        /// The game's own ember feedback for a change of this size: the floating ember text at the
        /// feedback position, then the wallet's update feedback.
        /// </summary>
        public static void ShowEmberDelta(float delta)
        {
            // A zero change shows nothing, not even the wallet feedback.
            if (delta == 0f) return;
            try
            {
                // Small changes still show at least one ember, e.g. 0.3 shows 1 and -0.2 shows -1;
                // 2.6 shows 3.
                int shown = delta > 0f
                    ? Math.Max(1,  Mathf.RoundToInt(delta))
                    : Math.Min(-1, Mathf.RoundToInt(delta));
                GameManager.SpawnEmberFeedback(FeedbackPosition, Quaternion.identity, shown, null);
            }
            catch { }
            // Separate try, so a failing floating text does not stop the wallet feedback, and the
            // other way round.
            try
            {
                var game = Game;
                var field = WalletPulseField;
                if (game == null || field == null) return;
                var feedback = field.GetValue(game);
                if (feedback == null) return;
                // Found by name at run time, so only a parameterless PlayFeedbacks is called; if
                // there is none, nothing plays.
                feedback.GetType().GetMethod("PlayFeedbacks", Type.EmptyTypes)?.Invoke(feedback, null);
            }
            catch { }
        }

        // ------------------------------------------------------------------
        // Global gravity
        // ------------------------------------------------------------------

        /// <summary>
        /// The game's fallback gravity, read from GravityManager's private field, or
        /// Physics2D.gravity when that field cannot be found.
        /// </summary>
        public static Vector2 Gravity
        {
            get
            {
                try
                {
                    var field = FallbackGravityField;
                    // Static field, so it is read with a null target.
                    if (field != null) return (Vector2)field.GetValue(null);
                    return Physics2D.gravity;
                }
                catch
                {
                    // Used only when reading gravity throws; a field that is merely absent falls
                    // back to Physics2D.gravity.
                    return new Vector2(0f, -9.81f);
                }
            }
        }

        private static FieldInfo FallbackGravityField
        {
            get
            {
                if (m_fallbackGravityResolved) return m_fallbackGravityField;
                m_fallbackGravityResolved = true;
                try
                {
                    m_fallbackGravityField = typeof(GravityManager).GetField(
                        "fallbackGravity", BindingFlags.NonPublic | BindingFlags.Static);
                }
                catch { m_fallbackGravityField = null; }
                return m_fallbackGravityField;
            }
        }

        /// <summary>
        /// Sets the global gravity through the game's own accessor, and applies it to
        /// Physics2D directly unless a custom gravity is in use.
        /// </summary>
        public static void SetGravity(Vector2 gravity)
        {
            try
            {
                GravityManager.SetFallbackGravity(gravity);
                // While a custom gravity is active, only the fallback is stored and Physics2D is
                // left as it is.
                if (!GravityManager.UsingCustomGravity) Physics2D.gravity = gravity;
            }
            catch { }
        }

        /// <summary>
        /// Compact state summary for in-game diagnostics; "?" if it cannot be read.
        /// </summary>
        public static string Diagnostics
        {
            get
            {
                try
                {
                    var g = Game;
                    // Same menu and loading split as GameStateManager's base state.
                    if (g == null) return InGameplayScene ? "loading" : "menu";
                    var fire = Fire;
                    string level = fire != null ? $"L{fire.GetDecimalFireLevel():F1}" : "no fire";
                    string extra = $"comets:{(CometsUnlocked ? "y" : "n")} fw:{FireworkSpawnerCount} cult:{CultistCount}";
                    // Example: "round 3 | L4.2 | 120 embers | comets:y fw:2 cult:5".
                    return $"{(RoundActive ? "round" : "upgrades")} {g.GetRoundNumber()} | {level} | " +
                           $"{g.GetCurrentEmbers():F0} embers | {extra}";
                }
                catch { return "?"; }
            }
        }
    }
}
