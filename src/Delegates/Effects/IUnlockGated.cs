namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// An effect that the player must unlock in the game first.
    /// </summary>
    public interface IUnlockGated
    {
        /// <summary>Null when unlocked, else why the effect can't run yet.</summary>
        string UnlockBlocked();
    }
}
