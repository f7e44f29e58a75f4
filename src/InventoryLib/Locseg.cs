/*
 * Table row pairing an auto-increment local Id, which starts at -1 until saved, with a server-side
 * identifier string and a name.
 */
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Locseg : IHasId
    {
        [PrimaryKey, AutoIncrement, Indexed]
        public int Id { get; set; }
        public string ServerLocsegId { get; set; }
        public string Name { get; set; }
        public Locseg()
        {
            Id = -1;
            ServerLocsegId = "";
            Name = "";
        }
    }
}
