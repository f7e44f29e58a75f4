using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// Lets the user pick one pair of a list. Built once and opened again on every tap: each
    /// ChooseAString pushes the page and completes, after it is popped, with the tapped pair, or
    /// with null when the user goes back.
    /// </summary>
    public partial class ChooseAStringPage : ContentPage
    {
        INavigation _navigation;
        TaskCompletionSource<CodeNamePair> _choice;

        public ChooseAStringPage(INavigation navigation, ChooseAStringViewModel viewmodel)
        {
            InitializeComponent();
            _navigation = navigation;
            BindingContext = viewmodel;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>The callers pass null; current is not shown.</summary>
        public async Task<CodeNamePair> ChooseAString(CodeNamePair current)
        {
            TaskCompletionSource<CodeNamePair> choice = new TaskCompletionSource<CodeNamePair>();
            _choice = choice;
            await _navigation.PushAsync(this);
            return await choice.Task;
        }

        async void Finish(CodeNamePair chosen)
        {
            TaskCompletionSource<CodeNamePair> choice = _choice;
            // A second tap while the page is closing does nothing.
            if (choice == null)
            {
                return;
            }
            _choice = null;
            try
            {
                await _navigation.PopAsync();
            }
            finally
            {
                choice.TrySetResult(chosen);
            }
        }

        protected void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            Finish(e.Item as CodeNamePair);
        }

        protected void GoBack(object sender, EventArgs e)
        {
            Finish(null);
        }

        protected override bool OnBackButtonPressed()
        {
            Finish(null);
            return true;
        }
    }
}
