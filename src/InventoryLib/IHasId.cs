namespace GalleDor.InventoryLib
{
    /// <summary>
    /// A record kept by BaseDatabase: a negative Id means not stored yet.
    /// </summary>
    public interface IHasId
    {
        int Id { get; set; }
    }
}
