/*
 * A stock line row in the local SQLite store. The column properties hold ids, codes and raw
 * values. The lookup members query the Repository tables each time they are read, and the
 * formatted members turn quantities and dates into display text, blank where a value is unset. The
 * note properties forward to a NoteFields record that is loaded by TrackId on first use and cached
 * until SyncWithDB. This class never saves the NoteFields record, so edits made through the note
 * setters change only that cached object.
 */
using System;
using SQLite;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// One trackid at one location (SourceId). RecordType "Download" is the line as downloaded,
    /// "New" a line created on the device. Product, plant, production type, category, locseg and
    /// location are held as ids or codes; the get-only display members look them up and are not
    /// columns. The notes are kept in NoteFields, by trackid.
    /// </summary>
    public class Prdtl2 : IHasId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string TrackId { get; set; }
        public string RecordType { get; set; }
        public int SourceId { get; set; }
        public int PlantId { get; set; }
        public int ProductId { get; set; }
        public int ProductionTypeId { get; set; }
        public int CategoryId { get; set; }
        public string Locseg { get; set; }
        public DateTime PlantDate { get; set; }
        public DateTime SellDate { get; set; }
        public double Qty { get; set; }
        /// <summary>Qty as downloaded.</summary>
        public double CancelQty { get; set; }
        public double Unsaleable { get; set; }
        public double Reserved { get; set; }
        public int RowSeq { get; set; }
        public int PickOrder { get; set; }
        public string SortString { get; set; }
        public string Description { get; set; }
        public string LockOrderno { get; set; }
        public string ErrorsWarnings { get; set; }
        /// <summary>Id of the row holding this line's values before a local change; -1 for none.</summary>
        public int OriginalValuesId { get; set; }
        /// <summary>Changed on the device and not uploaded.</summary>
        public bool Changed { get; set; }

        /// <summary>
        /// SQLite maps public properties, so these private fields live only in memory.
        /// </summary>
        private bool _isempty = false;
        private NoteFields _notefields = null;

        public Prdtl2()
        {
            Id = -1;
            TrackId = "";
            RecordType = "";
            SourceId = -1;
            PlantId = -1;
            ProductId = -1;
            ProductionTypeId = -1;
            CategoryId = -1;
            Locseg = "";
            // DateTime.MinValue marks an unset date, which the date strings show as "".
            PlantDate = DateTime.MinValue;
            SellDate = DateTime.MinValue;
            SortString = "";
            Description = "";
            LockOrderno = "";
            ErrorsWarnings = "";
            OriginalValuesId = -1;
        }

        /// <summary>A placeholder shown where a record is missing; it is never saved.</summary>
        public static Prdtl2 GetEmptyPrdtl2()
        {
            // The initializer can set the private flag because it runs inside the class.
            return new Prdtl2() { _isempty = true };
        }

        public bool IsEmptyRecord { get { return _isempty; } }
        public bool IsDownloadRecord { get { return RecordType == "Download"; } }
        public bool IsNewInventoryRecord { get { return RecordType == "New"; } }
        /// <summary>A downloaded stock line, on which Loss and Move are allowed.</summary>
        public bool IsRegularRecord { get { return RecordType == "Download"; } }

        /// <summary>Re-reads this record's stored values.</summary>
        public void SyncWithDB()
        {
            Prdtl2 stored = Repository.Prdtl2DB.GetPrdtl2(Id);
            // When the stored row is gone, the in-memory values are kept as they are.
            if (stored == null)
                return;
            // Copies every mapped column, Id included, from the stored row onto this same object,
            // so references already held to it see the stored values.
            foreach (var column in Repository.Prdtl2DB.GetMapping<Prdtl2>().Columns)
                column.SetValue(this, column.GetValue(stored));
            // Drops the cached notes, so the next note read reloads them from NotesDB; unsaved
            // note edits in memory are lost.
            _notefields = null;
        }

        #region Lookups
        /// <summary>
        /// Each read runs a fresh lookup; a location that is not found gives "".
        /// </summary>
        public string Source { get { return Repository.LocationDB.GetLocation(SourceId)?.Source ?? ""; } }
        public string SourceName { get { return Repository.LocationDB.GetLocation(SourceId)?.Title ?? ""; } }
        public string Pltno { get { return Repository.PlantDB.GetPlant(PlantId)?.Pltno ?? ""; } }
        public string Pltnme { get { return Repository.PlantDB.GetPlant(PlantId)?.Pltnme ?? ""; } }
        public string ProductStr { get { return Repository.ProductDB.GetProduct(ProductId)?.ServerProductId ?? ""; } }
        public string ProdDescr { get { return Repository.ProductDB.GetProduct(ProductId)?.ProdDescr ?? ""; } }
        public string ProductionTypeStr { get { return Repository.ProductionTypeDB.GetProductionType(ProductionTypeId)?.Pnt ?? ""; } }
        public string CategoryStr { get { return Repository.CategoryDB.GetCategory(CategoryId).ServerCategoryId; } }
        public string CategoryDescr { get { return Repository.CategoryDB.GetCategory(CategoryId).Description; } }
        public string LocsegDescr { get { return Repository.LocsegDB.FindLocseg(Locseg)?.Name ?? ""; } }
        #endregion

        #region Formatted values
        public double PrevQty { get { return CancelQty; } }
        /// <summary>
        /// CancelQty is the downloaded quantity, so this becomes true as soon as Qty moves away
        /// from it.
        /// </summary>
        public bool QtyChanged { get { return Qty != CancelQty; } }
        /// <summary>
        /// Qty 1234.6 is rounded by Convert.ToInt32 to 1235 and shown as "1,235" where the culture
        /// groups with commas; Convert rounds halves to even, so 2.5 shows "2".
        /// </summary>
        public string QtyStr { get { return string.Format("{0:#,0}", Convert.ToInt32(Qty)); } }
        public string PrevQtyStr { get { return string.Format("{0:#,0}", Convert.ToInt32(PrevQty)); } }
        /// <summary>
        /// Zero and negative values give "", so only positive amounts are shown.
        /// </summary>
        public string UnsaleableStr { get { return Unsaleable > 0 ? string.Format("{0:#,0}", Convert.ToInt32(Unsaleable)) : ""; } }
        public string ReservedStr { get { return Reserved > 0 ? string.Format("{0:#,0}", Convert.ToInt32(Reserved)) : ""; } }
        public string RowSeqStr { get { return RowSeq > 0 ? RowSeq.ToString() : ""; } }
        public string PickOrderStr { get { return PickOrder > 0 ? PickOrder.ToString() : ""; } }

        public string OrigQtyStr
        {
            get
            {
                // Falls back to this record when it has no original row or that row is missing, so
                // the current quantity is shown.
                Prdtl2 orig = OriginalValuesId < 0 ? this : Repository.Prdtl2DB.GetPrdtl2(OriginalValuesId) ?? this;
                return orig.QtyStr;
            }
        }

        public string PlantDateStr { get { return PlantDate > DateTime.MinValue ? PlantDate.ToString("MM/dd/yy") : ""; } }
        /// <summary>
        /// The Sql variants put the year first (yy/MM/dd) and the display variants use MM/dd/yy; in
        /// .NET formats, '/' becomes the current culture's date separator.
        /// </summary>
        public string PlantDateSqlStr { get { return PlantDate > DateTime.MinValue ? PlantDate.ToString("yy/MM/dd") : ""; } }
        public string SellDateStr { get { return SellDate > DateTime.MinValue ? SellDate.ToString("MM/dd/yy") : ""; } }
        public string SellDateSqlStr { get { return SellDate > DateTime.MinValue ? SellDate.ToString("yy/MM/dd") : ""; } }
        #endregion

        #region Notes
        private NoteFields Notefields
        {
            get
            {
                // Loaded once, then reused. A trackid with no notes gets a new NoteFields with Id
                // -1 and this TrackId, so the setters always have a target.
                if (_notefields == null)
                    _notefields = Repository.NotesDB.FindNotes(TrackId) ?? new NoteFields() { TrackId = TrackId };
                return _notefields;
            }
        }

        /// <summary>
        /// [Ignore] keeps these out of the Prdtl2 table; their values belong to NoteFields in
        /// Notes.db3.
        /// </summary>
        [Ignore]
        public string Notes { get { return Notefields.Notes; } set { Notefields.Notes = value; } }
        [Ignore]
        public string Notes1 { get { return Notefields.Notes1; } set { Notefields.Notes1 = value; } }
        [Ignore]
        public string Notes2 { get { return Notefields.Notes2; } set { Notefields.Notes2 = value; } }
        [Ignore]
        public string Notes3 { get { return Notefields.Notes3; } set { Notefields.Notes3 = value; } }
        [Ignore]
        public string Spec01 { get { return Notefields.Spec01; } set { Notefields.Spec01 = value; } }

        /// <summary>"N" when the trackid has notes, else "".</summary>
        public string NotesFlagStr
        {
            get
            {
                // Reads NotesDB directly rather than the cache, so edits made through the note
                // setters do not change the flag until they are stored.
                NoteFields nf = Repository.NotesDB.FindNotes(TrackId);
                if (nf == null)
                    return "";
                // Null parts concatenate as empty, so "N" is returned when any one field has text.
                return (nf.Notes + nf.Notes1 + nf.Notes2 + nf.Notes3 + nf.Spec01).Length > 0 ? "N" : "";
            }
        }
        #endregion
    }
}
