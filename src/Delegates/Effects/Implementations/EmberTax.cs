/*
 * Removes a quarter of the player's current embers at once and reports the amount MF.TakeEmbers
 * says it removed. Nothing registers a cleanup and there is no Stop override.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations {
	/*
	Ember tax: takes a quarter of the player's embers and shows what was
	actually taken. Immediate, never reverted.
	*/
	[Effect("ember_tax")]
	public class EmberTax : Effect {
		public EmberTax(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request) {
			var game = MF.Game;
			if (game == null) return EffectResponse.Retry(request.id, "The player isn't in the game right now.");

			float current = game.GetCurrentEmbers();
			if (current <= 0f) return EffectResponse.Retry(request.id, "The player has no embers to lose.");

			float taken = MF.TakeEmbers(current * 0.25f);
			// The returned amount is used instead of the requested one, so the message and the
			// floating delta match what actually left the wallet. If nothing was removed, the
			// request is retried.
			if (taken <= 0f) return EffectResponse.Retry(request.id, "The player has no embers to lose.");

			MF.ShowEmberDelta(-taken);
			Mod.ShowGameUiMessage("The taxman takes " + NumberFormatter.FormatCost(taken) + " embers!");
			return new EffectResponse(request.id, EffectStatus.Success);
		}
	}
}
