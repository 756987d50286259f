/*
 * Scales the cursor's detection radius by a Factor chosen by a subclass while the effect runs.
 * Start stores the amount added in m_applied and registers Revert with EffectCleanup under
 * CleanupKey, and Stop passes that key to EffectCleanup.Complete. Unlike the cult and clock
 * effects, it needs no active round, only a reachable cursor with a positive radius.
 */
using ConnectorLib.JSON;

using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations {
	/*
	Cursor detection radius multiply: scales CursorBehavior's detection radius
	by Factor for the duration. Revert takes back exactly what this applied,
	never going below a small minimum.
	*/
	public abstract class CursorSizeEffect : Effect {
		float m_applied;

		protected abstract float Factor { get; }
		protected abstract string Message { get; }
		protected abstract string CleanupKey { get; }

		protected CursorSizeEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request) {
			if (MF.Game == null) return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
			var cursor = MF.Cursor;
			if (cursor == null) return EffectResponse.Retry(request.id, "The cursor isn't reachable right now.");
			float current = cursor.GetDetectionRadius();
			if (current <= 0f) return EffectResponse.Retry(request.id, "The cursor isn't ready right now.");

			// Radius 2 with Factor 3 adds 4, giving 6. With Factor 0.33 it adds -1.34, giving
			// 0.66.
			m_applied = current * (Factor - 1f);
			cursor.SetDetectionRadius(current + m_applied);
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
				var cursor = MF.Cursor;
				if (cursor == null) return;
				// Removes only this effect's delta, with a floor of 0.01 so the radius stays
				// positive.
				cursor.SetDetectionRadius(Mathf.Max(0.01f, cursor.GetDetectionRadius() - m_applied));
			} catch {
			} finally {
				m_applied = 0f;
			}
		}
	}
}
