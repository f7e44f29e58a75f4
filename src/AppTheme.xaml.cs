/*
 * Code-behind for a XAML resource dictionary; its constructor loads the XAML-defined resources
 * into it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace GalleDor
{
	public partial class AppTheme : ResourceDictionary
    {
		public AppTheme()
		{
			InitializeComponent();
		}
	}
}
