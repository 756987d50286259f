/*
 * Drives the mod's request dispatch end to end through Host: each test sends effect codes and
 * checks the status and message the mod answers with. Each test builds its own Host, so the scene,
 * config and connection start fresh and are torn down by the using declaration. The tests cover
 * unknown codes, pause and cutscene refusals, locked effects, clashes between running timed
 * effects, and how timed effects tick.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PriroTia.Tests
{
    public class DispatchTests
    {
        [Fact]
        public void UnknownEffectIsUnavailable()
        {
            using var host = new Host();
            Assert.Equal("Unavailable", (string)host.Request("no_such_effect")["status"]);
        }

        [Fact]
        public void PauseMenuRefusesEffectsAndReachesTheApp()
        {
            using var host = new Host();
            // The test waits for a message whose state is Paused before sending, so the request
            // below reaches the mod only after it has reported the pause.
            Engine.PressKey(KeyCode.Escape);
            host.WaitFor(m => (string)m["state"] == "Paused");

            var response = host.Request("ember_tax");

            Assert.Equal("Retry", (string)response["status"]);
            Assert.Equal("The game is paused.", (string)response["message"]);
            // Embers still at 400 show that the refused effect took nothing.
            Assert.Equal(400f, host.Game.embers);

            // A cutscene is reported as BadPlayerState too, and the fire is still burning.
            Engine.PressKey(KeyCode.Escape);
            // The flag is set straight on the game, and the wait below needs the mod to notice it
            // on a later frame and report the new state.
            host.Game.inCutscene = true;
            host.WaitFor(m => (string)m["state"] == "BadPlayerState");
            Assert.Equal("The player can't take effects right now - a cutscene is playing or the fire is out.",
                (string)host.Request("ember_tax")["message"]);
        }

        [Fact]
        public void LockedEffectIsUnavailableWithItsReason()
        {
            using var host = new Host();
            host.Game.cometFuelUnlocked = false;

            var response = host.Request("comet_shower");

            Assert.Equal("Unavailable", (string)response["status"]);
            Assert.Equal("The player hasn't unlocked comets yet.", (string)response["message"]);
        }

        [Fact]
        public void RunningOrConflictingEffectIsRetried()
        {
            using var host = new Host();
            Assert.Equal("Success", (string)host.Request("stop_the_clock")["status"]);
            Assert.Equal("Success", (string)host.Request("magnet_hands")["status"]);

            // stop_the_clock is still running from above, so a second copy is refused with Retry,
            // and fat_fingers is refused while magnet_hands runs.
            Assert.Equal("Retry", (string)host.Request("stop_the_clock")["status"]);
            Assert.Equal("Retry", (string)host.Request("fat_fingers")["status"]);
            // The radius is compared to three decimals, so the refused fat_fingers must have left
            // it where magnet_hands put it.
            Assert.Equal(6f, Object.FindFirstObjectByType<CursorBehavior>().detectionRadius, 3);
        }

        [Fact]
        public void TimedEffectWithAZeroDurationRunsForItsOwnAndReverts()
        {
            using var host = new Host();
            // Even a zero duration produces a Finished message, and the clock must be running
            // again once it arrives.
            host.Finished(host.Request("stop_the_clock", duration: 0));
            Assert.False(host.Game.timerPaused);
        }

        [Fact]
        public void TimedEffectTicksOncePerSecond()
        {
            using var host = new Host();
            // 2500 ms covers two whole one-second ticks but not a third before the effect
            // finishes.
            host.Finished(host.Request("spawn_frenzy", duration: 2500));

            // A burst of 3 from each of the 3 spawners at the start, then one on each of 2 ticks.
            Assert.Equal(27, Object.FindObjectsByType<Flammable>(FindObjectsSortMode.None).Length);
        }
    }
}
