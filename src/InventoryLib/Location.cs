/*
 * Table row for a location, keyed by an auto-increment Id that starts at -1 so SaveElement inserts
 * it.
 */
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Location : IHasId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Source { get; set; }
        public string Sourced { get; set; }
        public string Sourcem { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// The constructor leaves these three at their defaults: null, null and false.
        /// </summary>
        public string DivisionName {get;set;}
        public string SectionName {get;set;}
        public bool FilterFlag { get; set; }

        public Location()
        {
            Id = -1;
            Source = "";
            Sourced = "";
            Sourcem = "";
            Title = "";
        }
    }
}
