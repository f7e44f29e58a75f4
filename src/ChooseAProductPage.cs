using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// ChooseAStringPage over the products of one plant: product id and description shown,
    /// filtered by either.
    /// </summary>
    public class ChooseAProductPage : ChooseAStringPage
    {
        private ChooseAProductPage(INavigation navigation, ChooseAStringViewModel viewmodel) : base(navigation, viewmodel)
        {
        }

        /// <summary>
        /// The chosen product, or null when the user goes back or no plant is given. current is
        /// not shown.
        /// </summary>
        public static async Task<Product> ChooseAProduct(INavigation navigation, Plant plant, Product current)
        {
            if (plant == null)
            {
                return null;
            }
            List<Product> products = Repository.ProductDB.GetProductsForPltno(plant.Pltno);
            NameValueList list = new NameValueList();
            foreach (Product product in products)
            {
                list.Add(new CodeNamePair() { Code = product.ServerProductId, DisplayName = product.ServerProductId + "  " + product.ProdDescr });
            }
            ChooseAStringViewModel viewmodel = new ChooseAStringViewModel(list);
            viewmodel.ScreenTitle = "Choose a Product";

            CodeNamePair chosen = await new ChooseAProductPage(navigation, viewmodel).ChooseAString(null);
            if (chosen == null)
            {
                return null;
            }
            return products.Find(p => p.ServerProductId == chosen.Code);
        }
    }
}
