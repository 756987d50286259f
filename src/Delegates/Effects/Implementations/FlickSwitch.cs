using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations {
	/*
	Flick switch: turns on CursorBehavior.clickToFlickMode for the duration.
	Unavailable when flick mode is already on or unlocked. Revert leaves it on
	if the player has unlocked it in the meantime.
	*/
	[Effect("flick_switch", 45f)]
	public class FlickSwitch : Effect {
		const string CLEANUP_KEY = "flick_switch";

		public FlickSwitch(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request) {
			if (MF.Game == null) return EffectResponse.Retry(request.id, "The player isn't in the game right now.");
			var cursor = MF.Cursor;
			if (cursor == null) return EffectResponse.Retry(request.id, "The cursor isn't reachable right now.");
			// Refusing when flick mode is already on keeps Revert from switching off a mode the
			// player already had.
			if (cursor.clickToFlickMode || MF.CursorFlickUnlocked)
				return EffectResponse.Unavailable(request.id, "The player has already unlocked flick mode.");

			cursor.clickToFlickMode = true;
			EffectCleanup.Register(CLEANUP_KEY, Revert);
			Mod.ShowGameUiMessage("Flick mode! Click things instead of dragging them.");
			return new EffectResponse(request.id, EffectStatus.Success);
		}

		public override EffectResponse Stop(EffectRequest request) {
			EffectCleanup.Complete(CLEANUP_KEY);
			return EffectResponse.Finished(request.id);
		}

		/// <summary>
		/// A missing cursor means there is nothing to undo, and exceptions are swallowed so cleanup
		/// never throws.
		/// </summary>
		void Revert() {
			try {
				var cursor = MF.Cursor;
				if (cursor == null) return;
				// Flick mode is cleared only while it is still locked, so an unlock earned during
				// the effect is kept.
				if (!MF.CursorFlickUnlocked) cursor.clickToFlickMode = false;
			} catch {
			}
		}
	}
}
