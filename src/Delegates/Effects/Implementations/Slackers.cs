/*
 * Cult speed effect with Factor 0.25, so a speed of 4 drops to 1. Its attribute names both zealots
 * and slackers, as the one on Zealots does.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations {
	// 0.25x cult pace: the cultists are dawdling.
	[Effect("slackers", 30f, "zealots", "slackers")]
	public class Slackers : CultSpeedEffect {
		public Slackers(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		protected override float Factor => 0.25f;
		protected override string Message => "The cult loses faith - they're dawdling.";
		protected override string CleanupKey => "slackers";
	}
}
