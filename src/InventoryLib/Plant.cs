/*
 * Table row for a plant that also carries a serial number assigned at construction.
 */
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Plant : IHasId
    {
        private int _serialnumber;
        /// <summary>
        /// Shared by all Plant objects and advanced without a lock: the first Plant gets 0, the
        /// next 1, and so on.
        /// </summary>
        private static int nextserialnumber = 0;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Pltno { get; set; }
        public string Pltnme { get; set; }
        public string Genus { get; set; }
        public bool ProductsDownloaded { get; set; }
        public bool Selected { get; set; }

        public int serialnumber { get { return _serialnumber; } }

        public Plant()
        {
            Clear();
            _serialnumber = nextserialnumber++;
        }

        /// <summary>
        /// Resets the stored fields to unsaved defaults but leaves the serial number unchanged. Id
        /// -1 makes SaveElement insert.
        /// </summary>
        public void Clear()
        {
            Id = -1;
            Pltno = "";
            Pltnme = "";
            Genus = "";
            ProductsDownloaded = false;
            Selected = false;
        }
    }
}
