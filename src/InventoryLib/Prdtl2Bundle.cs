/*
 * Shows one downloaded record together with the net effect of the transactions stored for it.
 * Nothing is cached, so every read of a quantity or date property queries the transaction store
 * again by the record's Id. Refresh reloads the record, then raises one change for all properties
 * on the main thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// One row of a location's track-id list: the downloaded (or New) record with the net effect
    /// of the transactions kept for it. The last Adj sets the dates shown.
    /// </summary>
    public class Prdtl2Bundle : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Prdtl2Bundle(Prdtl2 prdtl2)
        {
            AsDownloaded = prdtl2;
        }

        public Prdtl2 AsDownloaded { get; private set; }

        private Transaction LastAdj
        {
            get { return Repository.TransactionDB.GetTransactionsForPrdtl2(AsDownloaded.Id, "Adj").LastOrDefault(); }
        }

        private double NetQty
        {
            get { return AsDownloaded.Qty + Repository.TransactionDB.GetNetChange(AsDownloaded.Id); }
        }

        public string TrackId { get { return AsDownloaded.TrackId; } }
        public string Pltnme { get { return AsDownloaded.Pltnme; } }
        public string RowSeqStr { get { return AsDownloaded.RowSeqStr; } }
        public string Description { get { return AsDownloaded.Description; } }
        public string NotesFlagStr { get { return AsDownloaded.NotesFlagStr; } }
        public string PrevQtyStr { get { return AsDownloaded.PrevQtyStr; } }
        /// <summary>
        /// Convert.ToInt32 rounds to nearest, with halves to even, so a NetQty of 1234.6 shows as
        /// "1,235" under comma grouping.
        /// </summary>
        public string NetQtyStr { get { return string.Format("{0:#,0}", Convert.ToInt32(NetQty)); } }
        /// <summary>
        /// Compared with PrevQty, not Qty: Qty 10 with a net change of -3 gives 7, which counts as
        /// changed unless PrevQty is 7.
        /// </summary>
        public bool QtyChanged { get { return NetQty != AsDownloaded.PrevQty; } }

        /// <summary>
        /// With no Adj, or an Adj whose plant date is null, the downloaded date is shown and
        /// PlantDateChanged is false.
        /// </summary>
        public string PlantDateStr { get { return LastAdj?.ToPlantDateStr ?? AsDownloaded.PlantDateStr; } }
        public bool PlantDateChanged { get { return PlantDateStr != AsDownloaded.PlantDateStr; } }
        public string SellDateStr { get { return LastAdj?.ToSellDateStr ?? AsDownloaded.SellDateStr; } }
        public bool SellDateChanged { get { return SellDateStr != AsDownloaded.SellDateStr; } }

        /// <summary>Re-reads the record and tells the row to show it again.</summary>
        public void Refresh()
        {
            // An Id that is no longer found keeps the old record.
            AsDownloaded = Repository.Prdtl2DB.GetPrdtl2(AsDownloaded.Id) ?? AsDownloaded;
            Device.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty)));
        }
    }
}
