/*
 * Maps a production type to a SQLite table with an auto-incremented key; new instances hold Id -1
 * and empty texts, not nulls.
 */
using SQLite;

namespace GalleDor.InventoryLib
{
    public class ProductionType : IHasId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Pnt { get; set; }
        public string Description { get; set; }

        public ProductionType()
        {
            Id = -1;
            Pnt = "";
            Description = "";
        }
    }
}
