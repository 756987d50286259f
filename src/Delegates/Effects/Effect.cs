using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Base of every effect. The plug-in makes one instance of each class marked [Effect] and runs
    /// it on the main thread: Start when a request comes in, then, for a timed effect, Tick at a
    /// steady interval and Stop when its time is up.
    /// </summary>
    public abstract class Effect
    {
        #region Properties

        public PriroTiaMod Mod { get; }

        /// <summary>Who the effect is for; see GameStateManager.IsReady.</summary>
        public virtual EffectAudience Audience => EffectAudience.Player;

        #endregion
        #region Constructors

        /// <summary>Every effect is handed the client; its answers go back through the plug-in.</summary>
        protected Effect(PriroTiaMod mod, NetworkClient client)
        {
            Mod = mod;
        }

        #endregion
        #region Methods

        public abstract EffectResponse Start(EffectRequest request);

        /// <summary>Ends a timed effect; its Finished response goes back to the app.</summary>
        public virtual EffectResponse Stop(EffectRequest request)
        {
            return EffectResponse.Finished(request.id);
        }

        /// <summary>Called at a steady interval while a timed effect runs; null means nothing to report.</summary>
        public virtual EffectResponse Tick(EffectRequest request)
        {
            return null;
        }

        #endregion
    }
}
