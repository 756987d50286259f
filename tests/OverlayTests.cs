/*
 * Checks the mod's on-screen overlay by running frames and then reading what GUI.drawn holds:
 * effect messages, the connection indicator, the active-effect list, corner placement and the two
 * hotkeys. Most tests build Host from CONNECT plus one [Display] or [Controls] line, so the mod
 * still connects while only the setting under test changes.
 */
using UnityEngine;
using Xunit;

namespace PriroTia.Tests
{
    public class OverlayTests
    {
        /// <summary>
        /// Without this setting the mod does not connect unless it sees the app, as the last test
        /// shows. The trailing newline lets another section follow.
        /// </summary>
        private const string CONNECT = "[Advanced]\nAlwaysAttemptConnection = true\n";

        /// <summary>
        /// Texts holds only recent drawing: the F8 test shows GUI.drawn is empty once the overlay
        /// is hidden.
        /// </summary>
        private static List<string> Texts => GUI.drawn.Select(d => d.text).ToList();

        [Fact]
        public void MessageNamesTheViewerAndGoesAfterItsDuration()
        {
            using var host = new Host(CONNECT + "[Display]\nMessageDuration = 2");
            host.Request("stoke_fire", "Alice");
            host.Frames(0.1f);
            Assert.Contains("Alice: Someone threw a log on the fire!", Texts);

            // With MessageDuration = 2, another two seconds of frames takes the message past its
            // life.
            host.Frames(2.0f);
            Assert.DoesNotContain("Alice: Someone threw a log on the fire!", Texts);
        }

        [Theory]
        [InlineData("ShowViewerNames = false", "Someone threw a log on the fire!")]
        [InlineData("ShowInGameMessages = false", null)]
        public void MessageSettings(string setting, string shown)
        {
            using var host = new Host(CONNECT + "[Display]\n" + setting);
            host.Request("stoke_fire", "Alice");
            host.Frames(0.1f);
            // SingleOrDefault gives null when no drawn text mentions the log, which is what the
            // second case expects. Two matches would throw.
            Assert.Equal(shown, Texts.SingleOrDefault(t => t.Contains("log on the fire")));
        }

        [Fact]
        public void IndicatorIsGreenWhileConnectedAndRedWhenNot()
        {
            using var host = new Host();
            // Connected is read as a full green channel and disconnected as a full red one. The
            // colour changes only on frames after the socket closes.
            host.RunUntil(() => GUI.drawn.Any(d => d.text == "PRIROTIA" && d.color.g == 1f));

            host.CloseApp();
            host.RunUntil(() => GUI.drawn.Any(d => d.text == "PRIROTIA" && d.color.r == 1f));
            Assert.Contains("Lost the connection to PriroTia", Texts);
        }

        [Theory]
        [InlineData("ShowConnectionIndicator = false", "PRIROTIA")]
        [InlineData("ShowActiveEffects = false", "gale 30s")]
        public void ShowSettingsHideTheirPart(string setting, string part)
        {
            // The first Host uses default settings to prove the part is shown, so the second
            // proves the one setting alone hides it. The first is disposed before the second binds
            // the port.
            using (var host = new Host())
            {
                host.Request("gale");
                host.Frames(0.1f);
                // A request without a duration lists gale with 30 seconds.
                Assert.Contains(part, Texts);
            }
            using (var host = new Host(CONNECT + "[Display]\n" + setting))
            {
                host.Request("gale");
                host.Frames(0.1f);
                Assert.DoesNotContain(part, Texts);
            }
        }

        [Theory]
        [InlineData("Auto", false, true)]
        [InlineData("BottomLeft", true, false)]
        public void OverlaySitsInItsCorner(string corner, bool bottom, bool right)
        {
            using var host = new Host(CONNECT + "[Display]\nOverlayPosition = " + corner);
            host.Frames(0.1f);
            Rect rect = GUI.drawn.Single(d => d.text == "PRIROTIA").rect;
            // Screen halves decide the corner: Auto must land top right and BottomLeft bottom
            // left.
            Assert.Equal(bottom, rect.y > Screen.height / 2);
            Assert.Equal(right, rect.x > Screen.width / 2);
        }

        [Fact]
        public void DiagnosticsHotkeyCyclesTheOverlay()
        {
            using var host = new Host();
            Engine.PressKey(KeyCode.F8);
            host.Frames(0.1f);
            // F8 cycles through three states: diagnostics, nothing drawn, then the plain overlay
            // without diagnostics.
            Assert.Contains(Texts, t => t.StartsWith("round 1 | L2."));
            Assert.Contains("app not detected, connected to 127.0.0.1:51337", Texts);

            Engine.PressKey(KeyCode.F8);
            host.Frames(0.1f);
            Assert.Empty(GUI.drawn);

            Engine.PressKey(KeyCode.F8);
            host.Frames(0.1f);
            Assert.Contains("PRIROTIA", Texts);
            Assert.DoesNotContain(Texts, t => t.StartsWith("round 1"));
        }

        [Theory]
        [InlineData("F9", 2)]
        [InlineData("None", 1)]
        public void ReconnectHotkeyConnectsAgain(string key, int connections)
        {
            using var host = new Host(CONNECT + "[Controls]\nReconnectHotkey = " + key);
            // F9 is pressed whatever the configured key. With None it brings no new connection, so
            // Accept times out after one second.
            Engine.PressKey(KeyCode.F9);
            host.Frames(0.1f);
            if (connections > 1) host.Accept();
            else Assert.Throws<TimeoutException>(() => host.Accept(1));
        }

        [Fact]
        public void WithoutTheAppTheModDoesNotConnect()
        {
            // With empty settings and no accept, the mod reports that no app is present and never
            // connects, so a one-second Accept times out.
            using var host = new Host("", accept: false);
            host.RunUntil(() => Texts.Contains("No PriroTia app on this machine"));
            Assert.Throws<TimeoutException>(() => host.Accept(1));
        }
    }
}
