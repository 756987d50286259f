/*
 * Two effects that act on the list returned by MF.Spawners(true). SpawnFrenzy fires a burst from
 * every listed spawner in Start and again on each Tick. BurnASpawner picks one listed spawner at
 * random and damages it once. Both refuse with Retry when there is no game, no active round or an
 * empty list.
 */
using System;
using System.Collections.Generic;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// A burst from every working spawner now, and another on each tick.
    /// </summary>
    [Effect("spawn_frenzy", 20.0f)]
    public class SpawnFrenzy : Effect
    {
        public SpawnFrenzy(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            if (MF.Game == null)
                return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
            if (!MF.RoundActive)
                return EffectResponse.Retry(request.id, "The round hasn't started yet.");
            // Only Start checks for an empty list. A Tick with no spawners simply bursts nothing.
            if (MF.Spawners(true).Count == 0)
                return EffectResponse.Retry(request.id, "There are no working spawners right now.");

            Burst();
            Mod.ShowGameUiMessage("The spawners go into overdrive!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Tick(EffectRequest request)
        {
            // The list is fetched again on each tick, so spawners that join or drop out of it
            // mid-effect are picked up.
            Burst();
            return null;
        }

        private static void Burst()
        {
            foreach (PhysicalSpawner spawner in MF.Spawners(true))
            {
                // Each burst is guarded on its own, so one spawner that throws does not stop the
                // rest from firing.
                try { spawner.TriggerBurst(); } catch { }
            }
        }
    }

    /// <summary>
    /// Sets one randomly chosen working spawner alight.
    /// </summary>
    [Effect("burn_a_spawner")]
    public class BurnASpawner : Effect
    {
        /// <summary>
        /// One static Random is shared by every instance, so repeated requests draw from a single
        /// sequence.
        /// </summary>
        private static readonly Random RANDOM = new Random();

        public BurnASpawner(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            if (MF.Game == null)
                return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
            if (!MF.RoundActive)
                return EffectResponse.Retry(request.id, "The round hasn't started yet.");

            List<PhysicalSpawner> spawners = MF.Spawners(true);
            if (spawners.Count == 0)
                return EffectResponse.Retry(request.id, "There are no working spawners to burn.");

            // Next(Count) returns an index from 0 to Count - 1, and the empty case was refused
            // above.
            PhysicalSpawner spawner = spawners[RANDOM.Next(spawners.Count)];

            // If damaging the spawner throws, the effect reports Failure and no in-game message is
            // shown.
            try { spawner.GetDamagedInFire(); }
            catch { return EffectResponse.Failure(request.id, "The spawner couldn't be set alight."); }

            Mod.ShowGameUiMessage("A spawner goes up in flames!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }
}
