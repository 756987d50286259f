using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Gravity: scales the game's global gravity by Factor for the duration. Revert takes back
    /// exactly what this applied.
    /// </summary>
    public abstract class GravityEffect : Effect
    {
        #region Fields

        /// <summary>The applied change of gravity, so the revert can't undo anything else that adjusted it meanwhile.</summary>
        private Vector2 m_applied;

        protected abstract float Factor { get; }
        protected abstract string Message { get; }
        protected abstract string CleanupKey { get; }

        #endregion
        #region Constructors

        protected GravityEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
        #region Methods - Start

        public override EffectResponse Start(EffectRequest request)
        {
            if (MF.Game == null)
                return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
            if (!MF.RoundActive)
                return EffectResponse.Retry(request.id, "The round hasn't started yet.");

            // For example, gravity (0, -10) with Factor 0.2 stores (0, 8) and sets (0, -2).
            Vector2 current = MF.Gravity;
            m_applied = current * (Factor - 1.0f);
            MF.SetGravity(current + m_applied);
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
                MF.SetGravity(MF.Gravity - m_applied);
            }
            catch { }
            finally
            {
                m_applied = new Vector2(0.0f, 0.0f);
            }
        }

        #endregion
    }
}
