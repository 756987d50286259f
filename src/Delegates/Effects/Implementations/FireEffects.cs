using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Contributes part of a log to the fire - three quarters of one level's worth of fuel.
    /// </summary>
    [Effect("stoke_fire")]
    public class StokeFire : Effect
    {
        #region Fields

        /// <summary>How much of one level's worth of fuel a viewer adds - some, but not a whole level, so it takes several contributions to reach the next.</summary>
        private const float LEVEL_FRACTION = 0.75f;

        #endregion
        #region Constructors

        public StokeFire(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
        #region Methods - Start

        public override EffectResponse Start(EffectRequest request)
        {
            // FireGate.Blocked gives null when the fire can be touched, otherwise the reason,
            // which goes back to the viewer as a retry.
            string blocked = FireGate.Blocked();
            if (blocked != null)
                return EffectResponse.Retry(request.id, blocked);

            float perLevel = MF.FuelPerLevelHere;
            // With no fuel per level known, adding a fraction would add nothing, so the viewer is
            // asked to retry.
            if (perLevel <= 0.0f)
                return EffectResponse.Retry(request.id, "The fire isn't ready for that right now.");

            // With 100 fuel per level this adds 75, so two contributions pass a full level.
            MF.Fire.AddFuel(perLevel * LEVEL_FRACTION);
            Mod.ShowGameUiMessage("Someone threw a log on the fire!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        #endregion
    }

    /// <summary>
    /// Takes away a share of the fire's fuel.
    /// </summary>
    [Effect("smother_fire")]
    public class SmotherFire : Effect
    {
        #region Fields

        /// <summary>The share of the current fuel to take away.</summary>
        private const float TAKE_FRACTION = 0.4f;

        #endregion
        #region Constructors

        public SmotherFire(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
        #region Methods - Start

        public override EffectResponse Start(EffectRequest request)
        {
            string blocked = FireGate.Blocked();
            if (blocked != null)
                return EffectResponse.Retry(request.id, blocked);

            FireBehavior fire = MF.Fire;

            float current = fire.CurrentFuel;
            // With no fuel there is nothing to take, so this asks for a retry instead of reporting
            // a smother that did nothing.
            if (current <= 0.0f)
                return EffectResponse.Retry(request.id, "The fire is barely alight as it is.");

            // The amount is negative and scales with what is there. At 200 fuel this passes -80.
            fire.AddFuel(-current * TAKE_FRACTION);
            Mod.ShowGameUiMessage("Someone smothered the fire!");
            return new EffectResponse(request.id, EffectStatus.Success);
        }

        #endregion
    }

    /// <summary>
    /// A gale - the fire burns down faster for a while.
    /// </summary>
    [Effect("gale", 30.0f, new string[] { "gale", "dead_calm" })]
    public class Gale : WindEffect
    {
        #region Fields

        // Gale and DeadCalm name the same two keys in their attribute. Each uses its own effect id
        // as its cleanup key.
        protected override float Factor => 2.5f;
        protected override string Message => "A gale whips up - the fire is burning down fast!";
        protected override string CleanupKey => "gale";

        #endregion
        #region Constructors

        public Gale(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
    }

    /// <summary>
    /// Dead calm - the opposite: the fire burns down much slower for a while.
    /// </summary>
    [Effect("dead_calm", 30.0f, new string[] { "gale", "dead_calm" })]
    public class DeadCalm : WindEffect
    {
        #region Fields

        protected override float Factor => 0.25f;
        protected override string Message => "The air goes still - the fire holds steady.";
        protected override string CleanupKey => "dead_calm";

        #endregion
        #region Constructors

        public DeadCalm(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        #endregion
    }
}
