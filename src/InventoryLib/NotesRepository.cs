using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// Local store of the notes of each trackid, in Notes.db3.
    /// </summary>
    public class NotesRepository : BaseDatabase
    {
        public NotesRepository() : base(Path.Combine(Repository.DBLocation, "Notes.db3"))
        {
            CreateTable<NoteFields>();
        }

        /// <summary>The notes of a trackid, or null.</summary>
        public NoteFields FindNotes(string trackid)
        {
            lock (locker)
            {
                return Table<NoteFields>().FirstOrDefault(n => n.TrackId == trackid);
            }
        }

        /// <summary>The notes of the trackid a transaction goes to, or null.</summary>
        public NoteFields FindNotes(Transaction tx)
        {
            return FindNotes(tx.ToTrackid);
        }

        /// <summary>Forgets the local changes of these notes: none of them is uploaded.</summary>
        public void DeleteChanges(NoteFields notes)
        {
            notes.NotesChanged = false;
            notes.Notes1Changed = false;
            notes.Notes2Changed = false;
            notes.Notes3Changed = false;
            notes.Spec01Changed = false;
            SaveElement(notes);
        }
    }
}
