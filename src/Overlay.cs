/*
 * Queues short text messages with an expiry on Unity's unscaled clock, and each time Draw runs it
 * drops the expired ones and stacks the rest of the overlay as coloured GUI labels in one corner
 * of the screen. The lines always come in this order: connection indicator, messages, running
 * effects, then the diagnostics lines, each shown only if its ModConfig flag or the current mode
 * allows it. Because expiry uses Time.unscaledTime, pausing or slowing the game does not keep
 * messages on screen longer. Draw uses GUI.Label, which Unity only accepts during OnGUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// The mod's overlay, drawn with Unity's immediate-mode GUI from the plug-in's OnGUI: the
    /// connection indicator, the on-screen messages, the timed effects running and, when asked
    /// for, the diagnostics panel. Each part follows its ModConfig setting.
    /// </summary>
    public class Overlay
    {
        #region Fields

        public enum Mode
        {
            Normal,
            Diagnostics,
            Hidden
        }

        /// <summary>The corner that Auto picks, clear of the game's own on-screen UI.</summary>
        private const ModConfig.OverlayCorner AUTO_CORNER = ModConfig.OverlayCorner.TopRight;

        private const float LINE_HEIGHT = 22.0f;
        private const float WIDTH = 560.0f;
        private const float MARGIN = 10.0f;

        private readonly PriroTiaMod m_mod;
        private readonly List<(string Text, float Until)> m_messages = new List<(string Text, float Until)>();

        #endregion
        #region Properties

        public Mode Current { get; private set; }

        #endregion
        #region Constructors

        public Overlay(PriroTiaMod mod)
        {
            m_mod = mod;
        }

        #endregion
        #region Methods

        /// <summary>Normal, then the diagnostics panel, then hidden, then normal again.</summary>
        public void CycleMode()
        {
            // Relies on the enum's order and its count of three: Hidden (2) + 1 gives 3, and 3 % 3
            // wraps back to Normal (0).
            Current = (Mode)(((int)Current + 1) % 3);
        }

        public void AddMessage(string text)
        {
            ModConfig config = m_mod.ModConfig;
            // With messages switched off nothing is queued, so switching them on later shows none
            // of the skipped ones; a duration of 5 added at unscaled time 100 expires at 105.
            if (config.ShowInGameMessages.Value)
                m_messages.Add((text, Time.unscaledTime + config.MessageDuration.Value));
        }

        public void Draw()
        {
            // Pruning comes before the Hidden check, so messages keep expiring while the overlay
            // is hidden instead of all appearing when it returns.
            m_messages.RemoveAll(m => m.Until <= Time.unscaledTime);
            if (Current == Mode.Hidden)
                return;

            ModConfig config = m_mod.ModConfig;
            NetworkClient client = m_mod.Client;
            var lines = new List<(string Text, Color Color)>();
            if (config.ShowConnectionIndicator.Value)
                lines.Add(("PRIROTIA", client.Connected ? Color.green : Color.red));
            foreach (var message in m_messages)
                lines.Add((message.Text, Color.white));
            if (config.ShowActiveEffects.Value)
            {
                foreach (var effect in m_mod.ActiveEffects)
                    lines.Add(($"{effect.Id} {Math.Ceiling(effect.SecondsLeft)}s", Color.yellow));
            }
            if (Current == Mode.Diagnostics)
            {
                lines.Add((MF.Diagnostics, Color.white));
                lines.Add(($"game state: {m_mod.GameStateManager.CurrentState}", Color.white));
                lines.Add(($"app {(client.AppDetected ? "detected" : "not detected")}, "
                    + $"{(client.Connected ? "connected" : "not connected")} to {client.Address}", Color.white));
                lines.Add(($"{client.Status} | last error: {client.LastError ?? "none"}", Color.white));
            }

            ModConfig.OverlayCorner corner = config.OverlayPosition.Value;
            if (corner == ModConfig.OverlayCorner.Auto)
                corner = AUTO_CORNER;
            bool right = corner == ModConfig.OverlayCorner.TopRight || corner == ModConfig.OverlayCorner.BottomRight;
            bool bottom = corner == ModConfig.OverlayCorner.BottomLeft || corner == ModConfig.OverlayCorner.BottomRight;
            float x = right ? Screen.width - WIDTH - MARGIN : MARGIN;
            // In a bottom corner, the stack starts high enough that its last line ends MARGIN
            // above the bottom edge: 4 lines on a 1080-pixel screen start at 1080 - 10 - 88 = 982,
            // and a right corner on a 1920-pixel screen gives x = 1920 - 560 - 10 = 1350.
            float y = bottom ? Screen.height - MARGIN - lines.Count * LINE_HEIGHT : MARGIN;
            foreach (var line in lines)
            {
                GUI.color = line.Color;
                GUI.Label(new Rect(x, y, WIDTH, LINE_HEIGHT), line.Text);
                y += LINE_HEIGHT;
            }
            // Resets the colour so GUI drawing that runs later in the same OnGUI pass does not
            // inherit the last line's colour.
            GUI.color = Color.white;
        }

        #endregion
    }
}
