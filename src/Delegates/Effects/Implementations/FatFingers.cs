using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations {
	// About a third of the normal reach: things have to be grabbed almost on top of themselves.
	[Effect("fat_fingers", 30f, "fat_fingers", "magnet_hands")]
	public class FatFingers : CursorSizeEffect {
		public FatFingers(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		/// <summary>
		/// Radius 3 stores 3 × (0.33 − 1) = −2.01 and leaves 0.99, and Revert adds 2.01 back.
		/// </summary>
		protected override float Factor => 0.33f;
		protected override string Message => "Fat fingers - you can barely grab anything!";
		protected override string CleanupKey => "fat_fingers";
	}
}
