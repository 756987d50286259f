using System;
using BepInEx.Logging;
using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// Reports what is happening in the game to the viewers: mapping gameplay milestones
    /// onto the PriroTia GameState vocabulary and pushing state changes to the app.
    /// </summary>
    public class GameStateManager
    {
        /// <summary>
        /// Owning mod, used here only for its logger and its client connection to the app.
        /// </summary>
        private readonly PriroTiaMod ac;

        public GameStateManager(PriroTiaMod mod)
        {
            ac = mod;
            // Default provider reports no multiplayer, so Everyone effects are gated like any
            // other until the mod supplies a real one.
            IsMultiplayerProvider = () => false;
        }

        /// <summary>
        /// When true the window's focus counts toward effect availability. Off by default.
        /// </summary>
        public const bool CARE_ABOUT_FOCUS_DEFAULT = false;
        /// <summary>
        /// Static, so the setting is shared by every manager and read by both IsReady and
        /// GetGameState.
        /// </summary>
        public static bool CareAboutFocus { get; set; } = CARE_ABOUT_FOCUS_DEFAULT;

        /// <summary>
        /// Supplied by the mod: whether a multiplayer round is running. Effects marked
        /// EffectAudience.Everyone ride on it - see IsReady.
        /// </summary>
        public Func<bool> IsMultiplayerProvider;

        private bool IsMultiplayer
        {
            get
            {
                try
                {
                    // A throwing provider must not break availability checks; any failure counts
                    // as single-player.
                    return IsMultiplayerProvider();
                }
                catch
                {
                    return false;
                }
            }
        }

        // ------------------------------------------------------------------
        // Availability
        // ------------------------------------------------------------------

        /// <summary>
        /// True when the game can accept an effect right now. An effect with
        /// EffectAudience.Everyone is additionally accepted while a multiplayer round is
        /// running.
        /// </summary>
        public bool IsReady(Effect effect = null)
        {
            // Worked out before the state checks because every not-ready branch that can still
            // accept an effect falls back to this value.
            bool everyone = effect != null && effect.Audience == EffectAudience.Everyone && IsMultiplayer;
            // BaseState ignores focus, so focus is checked separately here and only when
            // CareAboutFocus is on.
            if (BaseState == GameState.Ready)
            {
                // In gameplay, the game is not ready while its window is out of focus.
                if (CareAboutFocus && !Application.isFocused) return everyone;
                return true;
            }
            // Paused and BadPlayerState still let Everyone effects through in multiplayer; Menu,
            // Loading and Error never do.
            if (BaseState == GameState.BadPlayerState || BaseState == GameState.Paused) return everyone;
            return false;
        }

        /// <summary>Computed afresh each time - see CurrentState for the cached reading.</summary>
        public GameState GetGameState()
        {
            // Focus is checked before the cached base state, so an unfocused window reports
            // NotFocused whatever the game is doing.
            if (CareAboutFocus && !Application.isFocused) return GameState.NotFocused;
            return BaseState;
        }

        /// <summary>
        /// The state of the game on its own, ignoring window focus.
        /// </summary>
        private GameState GetBaseState()
        {
            try
            {
                // With no game manager, the scene name separates loading into a round from sitting
                // in the menu.
                if (MF.Game == null) return MF.InGameplayScene ? GameState.Loading : GameState.Menu;
                // Order matters: an open settings menu reports Paused even during a cutscene or
                // after the fire dies.
                if (MF.SettingsMenuOpen) return GameState.Paused;
                if (MF.InCutscene) return GameState.BadPlayerState;
                // The fire is out and the player is deciding whether to restart the round.
                if (MF.FireDead) return GameState.BadPlayerState;
                return GameState.Ready;
            }
            catch (Exception e)
            {
                // Any exception from the game reports Error instead of throwing into the caller,
                // and the Error state is cached like any other reading.
                ac.Logger.LogError("ERROR in GetBaseState: " + e);
                return GameState.Error;
            }
        }

        // ------------------------------------------------------------------
        // Unlock gating (data-driven from the pack)
        // ------------------------------------------------------------------

        /// <summary>
        /// Whether an effect is allowed to run, and why not if it is not.
        /// Returns true when allowed; otherwise false with <paramref name="reason"/> set to the
        /// message sent back so the viewer's refund is explained.
        /// </summary>
        public bool IsEffectAvailable(Effect effect, out string reason)
        {
            // Effects that are not unlock-gated are always allowed.
            reason = null;
            if (effect is IUnlockGated gated)
            {
                try
                {
                    // A null reason means unlocked; any non-null string, even an empty one, blocks
                    // the effect.
                    reason = gated.UnlockBlocked();
                }
                catch (Exception e)
                {
                    ac.Logger.LogError("ERROR in UnlockBlocked: " + e);
                    // A failing unlock check is logged and treated as unlocked, so the effect is
                    // not refunded because of the check alone.
                    reason = null;
                }
                if (reason != null) return false;
            }
            return true;
        }

        /// <summary>
        /// Why the game is not ready for viewer effects right now. This is a user-facing
        /// text; keep it fair to the audience and avoid bug-report wording.
        /// </summary>
        public string DescribeCurrentState()
        {
            // Uses the cached CurrentState, so the text matches what was last computed until the
            // cache is invalidated.
            return Describe(CurrentState);
        }

        /// <summary>
        /// Describes a specific state the game can show viewers.
        /// </summary>
        public static string Describe(GameState state)
        {
            switch (state)
            {
                case GameState.Menu:
                    return "The player is still in the main menu.";
                case GameState.BadPlayerState:
                    return "The player can't take effects right now - a cutscene is playing or the fire is out.";
                case GameState.Paused:
                    return "The game is paused.";
                case GameState.Loading:
                    return "The game is still loading.";
                case GameState.NotFocused:
                    return "The game window is not focused.";
                case GameState.Ready:
                    // Null means there is nothing to explain; callers must handle a null
                    // description.
                    return null; // ready
                case GameState.Error:
                    return "The mod hit an error reading the game state. Check the BepInEx log.";
                default:
                    return "The game is not ready for effects right now.";
            }
        }

        // ------------------------------------------------------------------
        // Cached state
        // ------------------------------------------------------------------
        // Readings are kept until InvalidateStateCache drops them.

        private GameState? m_cachedState;
        /// <summary>
        /// Kept apart from m_cachedState because CurrentState adds the focus check on top of this
        /// reading.
        /// </summary>
        private GameState? m_cachedBaseState;

        /// <summary>Set when the next update must be sent even if the state did not change.</summary>
        private volatile bool m_stateResendRequested;

        // ------------------------------------------------------------------
        // State properties
        // ------------------------------------------------------------------
        public GameState CurrentState
        {
            get
            {
                // Focus is captured at first access too, so a change of focus is not seen until
                // InvalidateStateCache runs.
                if (!m_cachedState.HasValue) m_cachedState = GetGameState();
                return m_cachedState.Value;
            }
        }

        public GameState BaseState
        {
            get
            {
                if (!m_cachedBaseState.HasValue) m_cachedBaseState = GetBaseState();
                return m_cachedBaseState.Value;
            }
        }

        /// <summary>
        /// Drops the cached readings so the next access reads from the game again.
        /// </summary>
        public void InvalidateStateCache()
        {
            m_cachedState = null;
            m_cachedBaseState = null;
        }

        /// <summary>
        /// Asks for the next state update to be sent to the app whether or not it changed from
        /// the last one that was sent.
        /// </summary>
        public void RequestStateResend()
        {
            // Volatile so a request set from another thread is seen by the next UpdateGameState
            // call.
            m_stateResendRequested = true;
        }

        /// <summary>
        /// Sends the current state if it changed, or always when forced.
        /// </summary>
        public bool UpdateGameState(bool force = false)
        {
            // Sends the cached CurrentState, so callers that want a fresh reading invalidate the
            // cache first.
            return UpdateGameState(CurrentState, force);
        }

        public bool UpdateGameState(GameState newState, bool force)
        {
            return UpdateGameState(newState, null, force);
        }

        /// <summary>
        /// Sends a GameUpdate to the PriroTia app, with an optional message.
        /// </summary>
        public bool UpdateGameState(GameState newState, string message = null, bool force = false)
        {
            // A pending resend is consumed by whichever call comes next, even when that call would
            // have sent anyway.
            if (m_stateResendRequested)
            {
                m_stateResendRequested = false;
                force = true;
            }

            // Null before the first send, so the very first update always counts as a change.
            bool stateChanged = m_lastGameState != newState;
            if (force || stateChanged)
            {
                if (stateChanged) ac.Logger.LogInfo($"[PriroTia] Game state: {m_lastGameState?.ToString() ?? "(none)"} -> {newState}");
                // Recorded before sending, so a failed Send is not retried unless the state
                // changes again or a resend is forced.
                m_lastGameState = newState;
                return ac.Client.Send(new GameUpdate(newState, message));
            }
            // Nothing to send counts as success.
            return true;
        }

        private GameState? m_lastGameState = null;
    }
}
