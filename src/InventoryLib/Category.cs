/*
 * Holds one inventory category as an SQLite row with an auto-increment Id. The constructor sets Id
 * to -1 and both strings to empty.
 */
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Category : IHasId
    {
        [PrimaryKey, AutoIncrement, Indexed]
        public int Id { get; set; }
        public string ServerCategoryId { get; set; }
        public string Description { get; set; }
        public Category()
        {
            Id = -1;
            ServerCategoryId = "";
            Description = "";
        }
    }
}
