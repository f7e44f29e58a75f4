using SQLite;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// The notes of a trackid as downloaded, with a flag per field that was changed on the device
    /// and is still to be uploaded.
    /// </summary>
    public class NoteFields : IHasId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string TrackId { get; set; }
        public string Notes { get; set; }
        public string Notes1 { get; set; }
        public string Notes2 { get; set; }
        public string Notes3 { get; set; }
        public string Spec01 { get; set; }
        public bool NotesChanged { get; set; }
        public bool Notes1Changed { get; set; }
        public bool Notes2Changed { get; set; }
        public bool Notes3Changed { get; set; }
        public bool Spec01Changed { get; set; }

        public NoteFields()
        {
            Id = -1;
            TrackId = "";
            Notes = "";
            Notes1 = "";
            Notes2 = "";
            Notes3 = "";
            Spec01 = "";
        }
    }
}
