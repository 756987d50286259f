/*
 * Multiplies the cult's moveSpeed by a Factor chosen by a subclass while the effect runs, then
 * removes the same amount. Start checks for a game, a round and cultists, stores the speed change
 * in m_applied, and registers Revert with EffectCleanup under the subclass's CleanupKey. Stop
 * passes that key to EffectCleanup.Complete.
 */
using ConnectorLib.JSON;

using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations {
	/*
	Cult pace multiply: scales CultistManager.moveSpeed by Factor for the
	duration. Revert subtracts exactly what this applied, never going below 0.1.
	*/
	public abstract class CultSpeedEffect : Effect, IUnlockGated {
		/// <summary>
		/// Signed amount added to moveSpeed. It is negative when Factor is below 1.
		/// </summary>
		float m_applied;

		protected abstract float Factor { get; }
		protected abstract string Message { get; }
		protected abstract string CleanupKey { get; }

		protected CultSpeedEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		/// <summary>
		/// Returns a reason when the cultist count is zero or less. It returns null otherwise, and
		/// also when no game is loaded.
		/// </summary>
		public string UnlockBlocked() {
			if (MF.Game == null) return null;
			return MF.CultistCount <= 0 ? "The player has no cultists yet." : null;
		}

		public override EffectResponse Start(EffectRequest request) {
			if (MF.Game == null) return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
			if (!MF.RoundActive) return EffectResponse.Retry(request.id, "The round hasn't started yet.");
			var cult = MF.Cult;
			if (cult == null || MF.CultistCount == 0)
				return EffectResponse.Unavailable(request.id, "The player has no cultists yet.");
			float current = cult.moveSpeed;
			if (current <= 0f) return EffectResponse.Retry(request.id, "The cult isn't moving right now.");

			// With speed 4 and Factor 0.25 the delta is -3 and the speed becomes 1. Revert later
			// adds 3 back, so speed changes made by other code in between are kept.
			m_applied = current * (Factor - 1f);
			cult.moveSpeed = current + m_applied;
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
				var cult = MF.Cult;
				if (cult == null) return;
				cult.moveSpeed = Mathf.Max(0.1f, cult.moveSpeed - m_applied);
			} catch {
			} finally {
				// Cleared even when the cult is gone or the write throws.
				m_applied = 0f;
			}
		}
	}
}
