/*
 * Cult speed effect with Factor 2, so a speed of 4 becomes 8 and Revert takes the added 4 back
 * off.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations {
	// 2x cult pace.
	[Effect("zealots", 30f, "zealots", "slackers")]
	public class Zealots : CultSpeedEffect {
		public Zealots(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		protected override float Factor => 2f;
		protected override string Message => "The cult catches the spirit - they're sprinting!";
		protected override string CleanupKey => "zealots";
	}
}
