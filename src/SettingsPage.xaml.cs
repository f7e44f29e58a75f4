using System;
using Xamarin.Forms;

namespace GalleDor
{
    /// <summary>
    /// Edits the server settings. Back and OK keep them (a changed server clears the local
    /// tables); Cancel puts the stored ones back.
    /// </summary>
    public partial class SettingsPage : ContentPage
    {
        SettingsPageViewModel _viewmodel;

        public SettingsPage()
        {
            InitializeComponent();
            _viewmodel = new SettingsPageViewModel();
            BindingContext = _viewmodel;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        void GoBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            OnBackButtonPressed();
        }

        void CancelBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            _viewmodel.Cancel();
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            _viewmodel.CheckForChanges();
            Navigation.PopAsync();
            return true;
        }
    }
}
