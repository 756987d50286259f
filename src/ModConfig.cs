/*
 * Declares the mod's user settings through BepInEx, binding each one to a key in the given
 * ConfigFile and exposing the resulting ConfigEntry as a get-only property. All binding happens
 * once, in the constructor; BepInEx loads any value already saved under the same section and key,
 * or writes the default given here. Settings are grouped into Display, Controls and Advanced
 * sections.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// The mod's BepInEx configuration: display options, hotkeys and advanced connection settings.
    /// </summary>
    public class ModConfig
    {
        /// <summary>
        /// These names become the section headers in the config file, and BepInEx identifies a
        /// setting by section plus key, so renaming either makes a saved value unreachable and the
        /// default comes back.
        /// </summary>
        private const string SECTION_DISPLAY  = "Display";
        private const string SECTION_CONTROLS = "Controls";
        private const string SECTION_ADVANCED = "Advanced";

        /// <summary>
        /// Auto is the first member, so it is also the enum's zero value; it is the default bound
        /// for OverlayPosition.
        /// </summary>
        public enum OverlayCorner
        {
            Auto,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        public ConfigEntry<bool> ShowInGameMessages { get; }
        public ConfigEntry<bool> ShowConnectionIndicator { get; }
        public ConfigEntry<bool> ShowViewerNames { get; }
        public ConfigEntry<bool> ShowActiveEffects { get; }
        public ConfigEntry<float> MessageDuration { get; }
        public ConfigEntry<OverlayCorner> OverlayPosition { get; }
        public ConfigEntry<KeyCode> ReconnectHotkey { get; }
        public ConfigEntry<KeyCode> DiagnosticsHotkey { get; }
        public ConfigEntry<bool> AlwaysAttemptConnection { get; }

        /// <summary>
        /// Each property is assigned only here, so every entry exists before the object is handed
        /// out.
        /// </summary>
        public ModConfig(ConfigFile config)
        {
            ShowInGameMessages = config.Bind(
                SECTION_DISPLAY,
                "ShowInGameMessages",
                true,
                "Show PriroTia messages on screen (effects starting, connection status). " +
                "Turn this off for a clean capture.");

            ShowConnectionIndicator = config.Bind(
                SECTION_DISPLAY,
                "ShowConnectionIndicator",
                true,
                "Show the small PRIROTIA connection indicator (green when connected, red when not).");

            ShowViewerNames = config.Bind(
                SECTION_DISPLAY,
                "ShowViewerNames",
                true,
                "Include the name of the viewer who bought an effect in the on-screen message.");

            ShowActiveEffects = config.Bind(
                SECTION_DISPLAY,
                "ShowActiveEffects",
                true,
                "List the timed effects that are currently running, with the time left on each.");

            // The AcceptableValueRange makes BepInEx clamp the value into 1 to 10 seconds, so a
            // saved 15 is read as 10 and 0.5 as 1.
            MessageDuration = config.Bind(
                SECTION_DISPLAY,
                "MessageDuration",
                3f,
                new ConfigDescription(
                    "How long each on-screen message stays up, in seconds.",
                    new AcceptableValueRange<float>(1f, 10f)));

            OverlayPosition = config.Bind(
                SECTION_DISPLAY,
                "OverlayPosition",
                OverlayCorner.Auto,
                "Which corner of the screen the PriroTia overlay is drawn in. Auto uses the corner the pack picks to stay clear of this game's own on-screen UI.");

            // KeyCode.None is the value that turns the hotkey off.
            ReconnectHotkey = config.Bind(
                SECTION_CONTROLS,
                "ReconnectHotkey",
                KeyCode.F9,
                "Press this key in-game to force a PriroTia reconnect. Set to None to disable the hotkey.");

            DiagnosticsHotkey = config.Bind(
                SECTION_CONTROLS,
                "DiagnosticsHotkey",
                KeyCode.F8,
                "Press this key in-game to cycle the PriroTia overlay: normal, then the "
                + "full network diagnostics panel, then hidden. Set to None to disable the hotkey.");

            // The only setting in the Advanced section, and the only display or connection switch
            // here that defaults to off.
            AlwaysAttemptConnection = config.Bind(
                SECTION_ADVANCED,
                "AlwaysAttemptConnection",
                false,
                "Keep trying to connect to PriroTia even when the app can't be detected on "
                + "this machine. Turn this on if the mod reports \"No PriroTia app on this "
                + "machine\" while the app is definitely running - most often because it was started "
                + "as administrator, so the mod isn't allowed to see its process.");
        }
    }
}
