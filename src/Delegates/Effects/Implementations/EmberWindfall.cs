/*
 * Gives the player a quarter of their current embers, at least 50, in one step and shows the gain.
 * Nothing is undone later.
 */
using System;

using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations {
	/*
	Ember gift: a quarter of what the player already has, floored at 50.
	Immediate, never reverted.
	*/
	[Effect("ember_windfall")]
	public class EmberWindfall : Effect {
		public EmberWindfall(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request) {
			var game = MF.Game;
			if (game == null) return EffectResponse.Retry(request.id, "The player isn't in the game right now.");

			// 400 embers gives 100. 120 embers gives 30, which is raised to 50.
			float amount = Math.Max(50f, game.GetCurrentEmbers() * 0.25f);
			// A false return from GrantEmbers means nothing was granted, so the request is
			// retried.
			if (!MF.GrantEmbers(amount))
				return EffectResponse.Retry(request.id, "The wallet isn't reachable right now.");

			MF.ShowEmberDelta(amount);
			Mod.ShowGameUiMessage("A gift of " + NumberFormatter.FormatCost(amount) + " embers!");
			return new EffectResponse(request.id, EffectStatus.Success);
		}
	}
}
