namespace Game.Gameplay
{
    /// <summary>
    /// An item the player can take and drop.
    /// </summary>
    public interface IPlayerItem
    {
        void Take(Player player);
        void Drop(Player player);
    }

    /// <summary>
    /// An item the player stores when taking it instead of holding it.
    /// </summary>
    public interface IStorableItem : IPlayerItem
    {
    }
}
