/*
 * Maps a reason code and its name to a SQLite table with an auto-incremented key; new instances
 * hold Id -1 and empty texts.
 */
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Reason : IHasId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ReasonCode { get; set; }
        public string Name { get; set; }

        public Reason()
        {
            Id = -1;
            ReasonCode = "";
            Name = "";
        }
    }
}
