/*
 * Round-level effects that act on the GameManager reached through MF. Each Start first checks that
 * a game exists and a round is active, and refuses with Retry otherwise, or with Unavailable when
 * a needed unlock is missing. The timed effects (StopTheClock, CometShower, FireworkFrenzy) change
 * GameManager fields in Start and register their Revert with EffectCleanup under a per-class key.
 * Their Stop only completes that key. StormEarly is one-shot and registers nothing. Each Revert is
 * wrapped in try/catch, so an exception during cleanup is swallowed, and the comet and firework
 * reverts undo only the deltas they recorded.
 */
using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Pauses the round clock - the round doesn't end until it's resumed.
    /// </summary>
    [Effect("stop_the_clock", 20.0f)]
    public class StopTheClock : Effect
    {
        #region Fields

        /// <summary>
        /// The same key is passed to Register in Start and to Complete in Stop, which is how the
        /// two calls pair up.
        /// </summary>
        private const string CLEANUP_KEY = "stop_the_clock";

        #endregion
        #region Constructors

        public StopTheClock(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
        #region Methods - Start

        public override EffectResponse Start(EffectRequest request)
        {
            GameManager gm = MF.Game;
            if (gm == null)
                return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
            if (!MF.RoundActive)
                return EffectResponse.Retry(request.id, "The round hasn't started yet.");
            // A clock that is already paused is treated like one that has run out. This means this
            // effect never takes over a pause it did not make, and its Revert cannot later unpause
            // it.
            if (gm.timerPaused || gm.CurrentRoundTimer <= 0.0f)
                return EffectResponse.Retry(request.id, "The round is already over.");

            gm.timerPaused = true;
            // Revert is registered only after the pause succeeds, so no cleanup is queued for a
            // refused request.
            EffectCleanup.Register(CLEANUP_KEY, Revert);
            Mod.ShowGameUiMessage("The clock stops!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            // Stop does no unpausing itself. It completes the cleanup key that Start registered
            // Revert under.
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }

        /// <summary>
        /// Resumes the clock, unless the round is no longer active or its time has run out.
        /// </summary>
        private void Revert()
        {
            // The whole revert is guarded, so a failure while reading or writing game state is
            // caught and discarded instead of escaping the cleanup path.
            try
            {
                GameManager gm = MF.Game;
                if (gm == null)
                    return;
                // The clock resumes only while the round is still active and has time left. If the
                // round ended while the clock was stopped, the pause is left as it is.
                if (MF.RoundActive && gm.CurrentRoundTimer > 0.0f)
                    gm.timerPaused = false;
            }
            catch { }
        }

        #endregion
    }

    /// <summary>
    /// Brings the round's storm forward.
    /// </summary>
    [Effect("storm_early")]
    public class StormEarly : Effect
    {
        #region Constructors

        public StormEarly(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
        #region Methods - Start

        public override EffectResponse Start(EffectRequest request)
        {
            GameManager gm = MF.Game;
            if (gm == null)
                return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
            if (!MF.RoundActive)
                return EffectResponse.Retry(request.id, "The round hasn't started yet.");
            // As in StopTheClock, a paused timer or one at zero counts as the round already
            // ending.
            if (gm.timerPaused || gm.CurrentRoundTimer <= 0.0f)
                return EffectResponse.Retry(request.id, "The round is already ending.");
            // The finale round is refused outright, even when the other checks pass.
            if (gm.IsFinaleRound)
                return EffectResponse.Retry(request.id, "This is the final round - the ending has its own storm.");

            // This call has no matching cleanup, so nothing is reverted after the storm starts.
            gm.TriggerRainStart();
            Mod.ShowGameUiMessage("The storm comes early!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        #endregion
    }

    /// <summary>
    /// A comet shower - more comets, more often, with more fireballs, held for a while. Needs comets unlocked.
    /// </summary>
    [Effect("comet_shower", 30.0f)]
    public class CometShower : Effect, IUnlockGated
    {
        #region Fields

        private const string CLEANUP_KEY = "comet_shower";

        /// <summary>The comet chance is multiplied by this.</summary>
        private const float CHANCE_FACTOR = 3.0f;

        /// <summary>The comet interval shrinks to this share, so comets come more often.</summary>
        private const float INTERVAL_FACTOR = 0.25f;

        /// <summary>Extra fireballs per comet.</summary>
        private const int EXTRA_FIREBALLS = 3;

        /// <summary>The applied chance change, so the revert can't undo anything else that adjusted it meanwhile.</summary>
        private float m_appliedChance;

        /// <summary>The applied interval change.</summary>
        private float m_appliedInterval;

        /// <summary>What was actually added.</summary>
        private int m_appliedFireballs;

        #endregion
        #region Constructors

        public CometShower(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
        #region Methods - Gate

        /// <summary>
        /// Returns null when there is no game, so this gate does not block on that case; Start
        /// reports it as a Retry instead. Otherwise it returns a message only while comets are
        /// locked.
        /// </summary>
        public string UnlockBlocked()
        {
            if (MF.Game == null)
                return null;
            return MF.CometsUnlocked ? null : "The player hasn't unlocked comets yet.";
        }

        #endregion
        #region Methods - Start

        public override EffectResponse Start(EffectRequest request)
        {
            GameManager gm = MF.Game;
            if (gm == null)
                return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
            if (!MF.RoundActive)
                return EffectResponse.Retry(request.id, "The round hasn't started yet.");
            // A missing unlock is reported as Unavailable rather than Retry, unlike the state
            // checks above.
            if (!MF.CometsUnlocked)
                return EffectResponse.Unavailable(request.id, "The player hasn't unlocked comets yet.");

            float chance = gm.cometSpawnProbability;
            // The stored delta is the clamped target minus the current value. For example, a
            // chance of 0.2 gives Clamp01(0.6) - 0.2 = 0.4, and a chance of 0.5 gives Clamp01(1.5)
            // - 0.5 = 0.5, so the chance never exceeds 1.
            m_appliedChance = Mathf.Clamp01(chance * CHANCE_FACTOR) - chance;

            float interval = gm.cometSpawnInterval;
            // The delta is negative. For example, an interval of 8 gives 8 * (0.25 - 1) = -6, so
            // the interval becomes 2.
            m_appliedInterval = interval * (INTERVAL_FACTOR - 1.0f);

            m_appliedFireballs = EXTRA_FIREBALLS;

            // All three fields are written from the deltas computed above, so Revert can subtract
            // exactly those amounts.
            gm.cometSpawnProbability = chance + m_appliedChance;
            gm.cometSpawnInterval = interval + m_appliedInterval;
            gm.cometFireballCount = gm.cometFireballCount + m_appliedFireballs;

            EffectCleanup.Register(CLEANUP_KEY, Revert);
            Mod.ShowGameUiMessage("Comet shower!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }

        #endregion
        #region Methods - Revert

        private void Revert()
        {
            try
            {
                GameManager gm = MF.Game;
                if (gm == null)
                    return;

                // Subtracting the deltas undoes only this effect's share. For example, chance 0.6
                // - 0.4 gives 0.2, and interval 2 - (-6) gives 8. Results are kept within [0,1]
                // for chance, at least 0.5 for interval and at least 1 for fireballs.
                gm.cometSpawnProbability = Mathf.Clamp01(gm.cometSpawnProbability - m_appliedChance);
                gm.cometSpawnInterval = Math.Max(0.5f, gm.cometSpawnInterval - m_appliedInterval);
                gm.cometFireballCount = Math.Max(1, gm.cometFireballCount - m_appliedFireballs);
            }
            catch { }
            finally
            {
                // The finally block zeroes the deltas even when the game is gone or a write
                // throws, so a second Revert subtracts nothing.
                m_appliedChance = 0.0f;
                m_appliedInterval = 0.0f;
                m_appliedFireballs = 0;
            }
        }

        #endregion
    }

    /// <summary>
    /// A firework frenzy - more recursion levels and more child fireworks, held for a while. Gated until the player has firework spawners.
    /// </summary>
    [Effect("firework_frenzy", 30.0f)]
    public class FireworkFrenzy : Effect, IUnlockGated
    {
        #region Fields

        private const string CLEANUP_KEY = "firework_frenzy";

        /// <summary>Extra recursion levels.</summary>
        private const int EXTRA_LEVELS = 1;

        /// <summary>The child count grows by this factor.</summary>
        private const float CHILD_FACTOR = 2.0f;

        /// <summary>What the levels changed by, so the revert can't undo anything else that adjusted it meanwhile.</summary>
        private int m_appliedLevels;

        /// <summary>What the children changed by, so the revert can't undo anything else that adjusted it meanwhile.</summary>
        private int m_appliedChildren;

        #endregion
        #region Constructors

        public FireworkFrenzy(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
        #region Methods - Gate

        public string UnlockBlocked()
        {
            if (MF.Game == null)
                return null;
            // This has the same shape as the comet gate: null with no game, and a message only
            // while there are no firework spawners.
            return MF.FireworkSpawnerCount > 0 ? null : "The player has no firework spawners yet.";
        }

        #endregion
        #region Methods - Start

        public override EffectResponse Start(EffectRequest request)
        {
            GameManager gm = MF.Game;
            if (gm == null)
                return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
            if (!MF.RoundActive)
                return EffectResponse.Retry(request.id, "The round hasn't started yet.");
            if (MF.FireworkSpawnerCount == 0)
                return EffectResponse.Unavailable(request.id, "The player has no firework spawners yet.");

            m_appliedLevels = EXTRA_LEVELS;
            // Doubling adds the current count again. For example, 5 children gives (int)(5 * 1.0)
            // = 5 more, so 10 in total. A count of 0 still adds 1 through Math.Max.
            m_appliedChildren = Math.Max(1, (int)(gm.fireworkChildCount * (CHILD_FACTOR - 1.0f)));

            gm.fireworkRecursionLevel = gm.fireworkRecursionLevel + m_appliedLevels;
            gm.fireworkChildCount = gm.fireworkChildCount + m_appliedChildren;

            EffectCleanup.Register(CLEANUP_KEY, Revert);
            Mod.ShowGameUiMessage("Fireworks everywhere!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }

        #endregion
        #region Methods - Revert

        private void Revert()
        {
            try
            {
                GameManager gm = MF.Game;
                if (gm == null)
                    return;

                // Both values are floored at 1, so a smaller base set while the effect ran can't
                // be pushed to zero or below.
                gm.fireworkRecursionLevel = Math.Max(1, gm.fireworkRecursionLevel - m_appliedLevels);
                gm.fireworkChildCount = Math.Max(1, gm.fireworkChildCount - m_appliedChildren);
            }
            catch { }
            finally
            {
                // Zeroing after the revert means a repeated Revert leaves the fields untouched.
                m_appliedLevels = 0;
                m_appliedChildren = 0;
            }
        }

        #endregion
    }
}
