using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations {
	// 3x reach: the cursor grabs things from much further away.
	[Effect("magnet_hands", 30f, "fat_fingers", "magnet_hands")]
	public class MagnetHands : CursorSizeEffect {
		public MagnetHands(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		/// <summary>
		/// Radius 2 becomes 6, and Revert subtracts the stored 4.
		/// </summary>
		protected override float Factor => 3f;
		protected override string Message => "Magnet hands - grab everything!";
		protected override string CleanupKey => "magnet_hands";
	}
}
