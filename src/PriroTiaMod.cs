using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// The plug-in: BepInEx adds it to the game, and its Awake starts the mod. Requests from the
    /// app are run here, on Unity's main thread.
    /// </summary>
    [BepInPlugin(GUID, NAME, VERSION)]
    public class PriroTiaMod : BaseUnityPlugin
    {
        #region Fields

        public const string GUID = "priro.tia";
        public const string NAME = "PriroTia";
        public const string VERSION = "1.0.0";

        /// <summary>Seconds between two ticks of a timed effect.</summary>
        private const float TICK_INTERVAL = 1.0f;

        /// <summary>Seconds between two readings of the game state.</summary>
        private const float STATE_INTERVAL = 0.25f;

        private readonly Dictionary<string, (Effect Effect, EffectAttribute Info)> m_effects =
            new Dictionary<string, (Effect Effect, EffectAttribute Info)>();
        private readonly List<RunningEffect> m_running = new List<RunningEffect>();
        private readonly ConcurrentQueue<Action> m_mainThread = new ConcurrentQueue<Action>();
        private Overlay m_overlay;
        private float m_nextStateCheck;

        /// <summary>The request whose effect is running now, so its messages can name the viewer.</summary>
        private EffectRequest m_current;

        #endregion
        #region Properties

        /// <summary>Public, so the mod's other classes can log; BepInEx keeps its own protected.</summary>
        public new ManualLogSource Logger => base.Logger;
        public ModConfig ModConfig { get; private set; }
        public GameStateManager GameStateManager { get; private set; }
        public NetworkClient Client { get; private set; }

        /// <summary>The timed effects running, with the seconds each has left.</summary>
        internal IEnumerable<(string Id, float SecondsLeft)> ActiveEffects =>
            m_running.Select(r => (r.Id, r.End - Time.unscaledTime));

        #endregion
        #region Methods - Unity

        private void Awake()
        {
            ModConfig = new ModConfig(Config);
            GameStateManager = new GameStateManager(this);
            m_overlay = new Overlay(this);
            Client = new NetworkClient(this);
            foreach (Type type in typeof(PriroTiaMod).Assembly.GetTypes())
            {
                var info = type.GetCustomAttribute<EffectAttribute>();
                if (info != null && !type.IsAbstract)
                    m_effects[info.ID] = ((Effect)Activator.CreateInstance(type, this, Client), info);
            }
            Logger.LogInfo($"[PriroTia] {NAME} {VERSION} loaded with {m_effects.Count} effects.");
            Client.Start();
        }

        private void Update()
        {
            if (Pressed(ModConfig.DiagnosticsHotkey.Value))
                m_overlay.CycleMode();
            if (Pressed(ModConfig.ReconnectHotkey.Value))
                Client.Reconnect();
            if (Time.unscaledTime >= m_nextStateCheck)
            {
                m_nextStateCheck = Time.unscaledTime + STATE_INTERVAL;
                GameStateManager.InvalidateStateCache();
                GameStateManager.UpdateGameState();
            }
            while (m_mainThread.TryDequeue(out Action action))
                action();
            RunTimedEffects();
        }

        private void OnGUI()
        {
            m_overlay.Draw();
        }

        private void OnDestroy()
        {
            Client?.Dispose();
        }

        #endregion
        #region Methods - Effects

        /// <summary>KeyCode.None turns a hotkey off.</summary>
        private static bool Pressed(KeyCode key)
        {
            return key != KeyCode.None && Input.GetKeyDown(key);
        }

        /// <summary>Queues work for the main thread, from any thread.</summary>
        internal void Post(Action action)
        {
            m_mainThread.Enqueue(action);
        }

        /// <summary>Runs a request from the app and sends back the answer.</summary>
        internal void Dispatch(EffectRequest request)
        {
            if (request.code == null || !m_effects.TryGetValue(request.code, out var entry))
            {
                Client.Send(EffectResponse.Unavailable(request.id, $"Unknown effect: {request.code}"));
                return;
            }
            if (!GameStateManager.IsReady(entry.Effect))
            {
                Client.Send(EffectResponse.Retry(request.id, GameStateManager.DescribeCurrentState()));
                return;
            }
            if (!GameStateManager.IsEffectAvailable(entry.Effect, out string reason))
            {
                Client.Send(EffectResponse.Unavailable(request.id, reason));
                return;
            }

            // A timed effect runs for the request's duration, else (none, or not above 0) for its
            // attribute's, so that it always ends and reverts.
            float duration = entry.Info.DefaultDuration <= 0.0f ? 0.0f
                : request.duration > 0 ? request.duration.Value / 1000.0f : entry.Info.DefaultDuration;
            RunningEffect clash = duration <= 0.0f ? null
                : m_running.FirstOrDefault(r => r.Id == entry.Info.ID || entry.Info.Conflicts.Contains(r.Id));
            if (clash != null)
            {
                Client.Send(EffectResponse.Retry(request.id, clash.Id == entry.Info.ID
                    ? "That effect is already running."
                    : $"That effect can't run while {clash.Id} is running."));
                return;
            }

            EffectResponse response = Call(entry.Effect.Start, request);
            Client.Send(response);
            if (duration > 0.0f && response.status == EffectStatus.Success)
            {
                float now = Time.unscaledTime;
                m_running.Add(new RunningEffect
                {
                    Id = entry.Info.ID,
                    Effect = entry.Effect,
                    Request = request,
                    End = now + duration,
                    NextTick = now + TICK_INTERVAL
                });
            }
        }

        /// <summary>Ticks the timed effects that are running, and stops those whose time is up.</summary>
        private void RunTimedEffects()
        {
            float now = Time.unscaledTime;
            foreach (RunningEffect running in m_running.ToArray())
            {
                if (now >= running.End)
                {
                    m_running.Remove(running);
                    Client.Send(Call(running.Effect.Stop, running.Request));
                }
                else if (now >= running.NextTick)
                {
                    running.NextTick += TICK_INTERVAL;
                    EffectResponse response = Call(running.Effect.Tick, running.Request);
                    if (response != null)
                        Client.Send(response);
                }
            }
        }

        /// <summary>Runs one step of an effect; an exception becomes a Failure.</summary>
        private EffectResponse Call(Func<EffectRequest, EffectResponse> step, EffectRequest request)
        {
            m_current = request;
            try
            {
                return step(request);
            }
            catch (Exception e)
            {
                Logger.LogError($"ERROR in {request.code}: {e}");
                return EffectResponse.Failure(request.id, "The effect failed.");
            }
            finally
            {
                m_current = null;
            }
        }

        #endregion
        #region Methods - Messages

        /// <summary>Logs the message and shows it on screen, naming the viewer whose effect shows it.</summary>
        public void ShowGameUiMessage(string message)
        {
            if (m_current?.viewer != null && ModConfig.ShowViewerNames.Value)
                message = $"{m_current.viewer}: {message}";
            Logger.LogInfo("[PriroTia] " + message);
            m_overlay.AddMessage(message);
        }

        #endregion

        private class RunningEffect
        {
            public string Id;
            public Effect Effect;
            public EffectRequest Request;
            public float End;
            public float NextTick;
        }
    }
}
