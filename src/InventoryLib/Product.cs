/*
 * A product row in the local SQLite store. ServerProductId is the code that ChooseAProductPage
 * lists and matches a chosen pair against, while PlantId, Pltno and Pltnme link the product to its
 * plant.
 */
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Product : IHasId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ServerProductId { get; set; }
        public string Pltno { get; set; }
        public string Pltnme { get; set; }
        public string Genus { get; set; }
        public int PlantId { get; set; }
        public string ProdDescr { get; set; }
        public string Size { get; set; }
        public string Type { get; set; }
        public string Grade { get; set; }

        public Product()
        {
            // Id and PlantId start at -1, meaning not stored and no plant, and every string starts
            // empty.
            Id = -1;
            ServerProductId = "";
            Pltno = "";
            Pltnme = "";
            Genus = "";
            PlantId = -1;
            ProdDescr = "";
            Size = "";
            Type = "";
            Grade = "";
        }
    }
}
