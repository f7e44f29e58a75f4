/*
 * Defines a record that SQLite stores, with an integer key that SQLite assigns, two text fields
 * and a flag.
 */
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Section : IHasId
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }
        public string Sourcem { get; set; }
        public string Name { get; set; }
        public bool FilterFlag { get; set; }
        /// <summary>
        /// Starts both strings empty instead of null, so a new section has no null text fields.
        /// </summary>
        public Section()
        {
            Sourcem = "";
            Name = "";
            FilterFlag = false;
        }
    }
}
