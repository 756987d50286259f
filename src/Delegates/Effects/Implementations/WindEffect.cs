using System;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Wind: scales how fast the fire burns its fuel by Factor for the duration. Revert takes back
    /// exactly what this applied, never going below a small minimum.
    /// </summary>
    public abstract class WindEffect : Effect
    {
        #region Fields

        /// <summary>The applied change of burn rate, so the revert can't undo anything else that adjusted it meanwhile.</summary>
        private float m_applied;

        protected abstract float Factor { get; }
        protected abstract string Message { get; }
        protected abstract string CleanupKey { get; }

        #endregion
        #region Constructors

        protected WindEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
        #region Methods - Start

        public override EffectResponse Start(EffectRequest request)
        {
            string blocked = FireGate.Blocked();
            if (blocked != null)
                return EffectResponse.Retry(request.id, blocked);

            FireBehavior fire = MF.Fire;
            float current = fire.burnRate;
            // A fire that isn't burning anything would give a zero change, so it is retried.
            if (current <= 0.0f)
                return EffectResponse.Retry(request.id, "The fire isn't burning right now.");

            // For example, a burn rate of 2 with Factor 2.5 stores 3 and sets 5.
            m_applied = current * (Factor - 1.0f);
            fire.burnRate = current + m_applied;
            EffectCleanup.Register(CleanupKey, Revert);
            Mod.ShowGameUiMessage(Message);
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            EffectCleanup.Complete(CleanupKey);
            return EffectResponse.Finished(request.id);
        }

        #endregion
        #region Methods - Revert

        private void Revert()
        {
            try
            {
                FireBehavior fire = MF.Fire;
                if (fire == null)
                    return;
                fire.burnRate = Math.Max(0.01f, fire.burnRate - m_applied);
            }
            catch { }
            finally
            {
                m_applied = 0.0f;
            }
        }

        #endregion
    }
}
