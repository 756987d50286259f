/*
 * Declares the low_gravity effect by giving the GravityEffect base its factor, message and cleanup
 * key; the attribute lists low_gravity and heavy_gravity together.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Low gravity - the player floats.
    /// </summary>
    [Effect("low_gravity", 30.0f, new string[] { "low_gravity", "heavy_gravity" })]
    public class LowGravity : GravityEffect
    {
        #region Fields

        // 0.2 is the multiplier handed to GravityEffect through this override.
        protected override float Factor => 0.2f;
        protected override string Message => "Gravity gives up - everything floats!";
        protected override string CleanupKey => "low_gravity";

        #endregion
        #region Constructors

        public LowGravity(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
    }
}
