/*
 * Multiplies the global Time.timeScale by a Factor chosen by a subclass during an active round,
 * then later removes only that delta. Start stores the delta in m_applied and registers Revert
 * with EffectCleanup under CleanupKey. Stop passes that key to EffectCleanup.Complete.
 */
using ConnectorLib.JSON;

using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations {
	/*
	Game clock multiply: scales the global Time.timeScale by Factor for the
	duration. Revert subtracts exactly what this applied, never going below 0.1.
	*/
	public abstract class TimeScaleEffect : Effect {
		float m_applied;

		protected abstract float Factor { get; }
		protected abstract string Message { get; }
		protected abstract string CleanupKey { get; }

		protected TimeScaleEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request) {
			if (MF.Game == null) return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
			if (!MF.RoundActive) return EffectResponse.Retry(request.id, "The round hasn't started yet.");
			float current = Time.timeScale;
			// A scale of zero or below is retried, because multiplying zero would give no delta.
			if (current <= 0f) return EffectResponse.Retry(request.id, "The game is stopped right now.");

			m_applied = current * (Factor - 1f);
			Time.timeScale = current + m_applied;
			EffectCleanup.Register(CleanupKey, Revert);
			Mod.ShowGameUiMessage(Message);
			return new EffectResponse(request.id, EffectStatus.Success);
		}

		public override EffectResponse Stop(EffectRequest request) {
			EffectCleanup.Complete(CleanupKey);
			return EffectResponse.Finished(request.id);
		}

		void Revert() {
			try {
				// Scale 1 with Factor 2 gives a delta of 1. If the scale drops to 0 before Revert
				// runs, 0 - 1 is clamped up to the 0.1 floor.
				Time.timeScale = Mathf.Max(0.1f, Time.timeScale - m_applied);
			} catch {
			} finally {
				m_applied = 0f;
			}
		}
	}
}
