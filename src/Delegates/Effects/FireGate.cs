namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Whether the fire can be touched by an effect right now.
    /// </summary>
    public static class FireGate
    {
        #region Methods

        /// <summary>Null when the fire can be touched, else the reason, sent back as a retry.</summary>
        public static string Blocked()
        {
            if (MF.Game == null)
                return "The player isn't in the game right now.";
            if (!MF.RoundActive)
                return "The round hasn't started yet.";
            if (MF.Fire == null)
                return "The fire isn't reachable right now.";
            if (MF.FireDead)
                return "The fire is out - wait for the next round.";
            if (MF.RainIncoming)
                return "The storm is coming - the fire can't be reached.";
            return null;
        }

        #endregion
    }
}
