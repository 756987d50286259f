namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Who an effect is for: the player, or everyone in a multiplayer round.
    /// </summary>
    public enum EffectAudience
    {
        Player,
        Everyone
    }
}
