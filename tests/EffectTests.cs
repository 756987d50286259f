/*
 * Checks every effect code once: it reads the game value the effect should touch, sends the code
 * through Host with a short duration, and compares the sign of the change with the expected
 * direction. Read maps each code to that value and turns flags into 0 or 1, so every case compares
 * as a number. Timed effects are then awaited to Finished and must restore the value read before
 * the request.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PriroTia.Tests
{
    public class EffectTests
    {
        /// <summary>
        /// Read runs before and after a request in the same scene, so both reads find the same
        /// cursor and managers. Any code not listed, such as burn_a_spawner, counts the spawners
        /// whose isDisabled is false.
        /// </summary>
        private static float Read(string code, GameManager g)
        {
            var cursor = Object.FindFirstObjectByType<CursorBehavior>();
            switch (code)
            {
                case "ember_tax": case "ember_windfall": return g.embers;
                case "stoke_fire": case "smother_fire": return g.fireBehavior.fuel;
                case "gale": case "dead_calm": return g.fireBehavior.burnRate;
                case "fat_fingers": case "magnet_hands": return cursor.detectionRadius;
                case "flick_switch": return cursor.clickToFlickMode ? 1 : 0;
                case "low_gravity": return Physics2D.gravity.y;
                case "zealots": case "slackers": return CultistManager.Instance.moveSpeed;
                case "stop_the_clock": return g.timerPaused ? 1 : 0;
                case "storm_early": return g.rainStarted ? 1 : 0;
                case "comet_shower": return g.cometSpawnProbability;
                case "firework_frenzy": return g.fireworkChildCount;
                case "spawn_frenzy": return Object.FindObjectsByType<Flammable>(FindObjectsSortMode.None).Length;
                default: return g.physicalSpawners.Count(s => !s.isDisabled);
            }
        }

        /// <summary>Each effect succeeds and changes the game; a timed one ends with Finished and takes its change back.</summary>
        [Theory]
        [InlineData("ember_tax", -1, false)]
        [InlineData("ember_windfall", 1, false)]
        [InlineData("stoke_fire", 1, false)]
        [InlineData("smother_fire", -1, false)]
        [InlineData("gale", 1, true)]
        [InlineData("dead_calm", -1, true)]
        [InlineData("fat_fingers", -1, true)]
        [InlineData("magnet_hands", 1, true)]
        [InlineData("flick_switch", 1, true)]
        [InlineData("low_gravity", 1, true)]
        [InlineData("zealots", 1, true)]
        [InlineData("slackers", -1, true)]
        [InlineData("stop_the_clock", 1, true)]
        [InlineData("storm_early", 1, false)]
        [InlineData("comet_shower", 1, true)]
        [InlineData("firework_frenzy", 1, true)]
        [InlineData("spawn_frenzy", 1, false)]
        [InlineData("burn_a_spawner", -1, false)]
        public void EffectChangesTheGame(string code, int direction, bool reverts)
        {
            using var host = new Host();
            float before = Read(code, host.Game);

            // A 300 ms duration keeps timed effects short, so their Finished message arrives well
            // within WaitFor's five-second limit.
            var response = host.Request(code, duration: 300);

            Assert.Equal("Success", (string)response["status"]);
            // Only the sign is compared, so any size of change passes. For example, ember_tax
            // passes with -1 as long as it lowers embers by any amount.
            Assert.Equal(direction, Math.Sign(Read(code, host.Game) - before));
            if (reverts)
            {
                host.Finished(response);
                // The restore is checked to three decimal places, so float rounding while
                // reverting a value still passes.
                Assert.Equal(before, Read(code, host.Game), 3);
            }
        }
    }
}
