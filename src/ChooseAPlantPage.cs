/*
 * Shows the plants in the shared string chooser, with each plant number as the code and its name
 * as the display text. The chosen pair is then mapped back to its Plant object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>ChooseAStringPage over the plants: name shown, filtered by name or number.</summary>
    public class ChooseAPlantPage : ChooseAStringPage
    {
        /// <summary>
        /// Private, so pages of this kind are only built through ChooseAPlant.
        /// </summary>
        private ChooseAPlantPage(INavigation navigation, ChooseAStringViewModel viewmodel) : base(navigation, viewmodel)
        {
        }

        /// <summary>The chosen plant, or null when the user goes back.</summary>
        public static async Task<Plant> ChooseAPlant(INavigation navigation)
        {
            List<Plant> plants = Repository.PlantDB.GetAllPlants();
            NameValueList list = new NameValueList();
            foreach (Plant plant in plants)
            {
                list.Add(new CodeNamePair() { Code = plant.Pltno, DisplayName = plant.Pltnme });
            }
            ChooseAStringViewModel viewmodel = new ChooseAStringViewModel(list);
            viewmodel.ScreenTitle = "Choose a Plant";

            CodeNamePair chosen = await new ChooseAPlantPage(navigation, viewmodel).ChooseAString(null);
            if (chosen == null)
            {
                return null;
            }
            // Matches by plant number, so if two plants share a number the first in the list is
            // returned.
            return plants.Find(p => p.Pltno == chosen.Code);
        }
    }
}
