/*
 * Lists the inventory items of one Location through B2_TrackIdListPageViewModel, drawing each row
 * with B2_TrackIdCell. Tapping a row stores it as the view model's SelectedItem. The Go handlers
 * then open a transaction or details page for that item. Each handler pushes its page only when
 * the top of the navigation stack is not already that page type. OnAppearing refreshes the view
 * model and passes whether a full reload was requested, a flag that only GoNew sets.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalleDor.InventoryLib;

namespace GalleDor
{
    public partial class B2_TrackIdListPage : ContentPage
    {
        B2_TrackIdListPageViewModel _viewmodel;
        /// <summary>
        /// Set just before each push and cleared right after it in the same handler; ListItemTapped
        /// and GoSummary ignore input while it is set.
        /// </summary>
        Boolean _navigating;
        Location _location;
        /// <summary>
        /// Set by GoNew, passed to the next refresh in OnAppearing and then cleared, so only that
        /// one refresh is told to reload.
        /// </summary>
        Boolean _reloadneeded;

        public B2_TrackIdListPage(Location loc)
        {
            InitializeComponent();
            _location = loc;
            _navigating = false;
            // The view model is both the page's binding context and the holder of the selection
            // the Go handlers act on.
            _viewmodel = new B2_TrackIdListPageViewModel(_location);
            this.BindingContext = _viewmodel;
            // When the VM uses its own itemSource then this is enough to display the list
            itemList.ItemTemplate = new DataTemplate(typeof(B2_TrackIdCell));

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_viewmodel != null)
            {
                // Always refresh the list - the chance is too high that necessary changes have become invalid
                itemList.BeginRefresh();
                // BeginRefresh and EndRefresh bracket the view model refresh, which gets the
                // pending reload flag.
                _viewmodel.Refresh(_reloadneeded);
                itemList.EndRefresh();
                _reloadneeded = false;
            }
        }

        void ListItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!_navigating)
            {
                // A tap with no item is ignored and the current selection is kept.
                if (e.Item == null) return;

                _viewmodel.SelectedItem = (Prdtl2Bundle)e.Item;
            }
        }

        void GoBack(Object sender, EventArgs e)
        {
            CPGlobals.Click();
            // This reuses the back-button path, so the on-screen back control and the hardware
            // back button both pop the page.
            OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            // Close this page
           
            base.Navigation.PopAsync();
            // Returning true tells the platform the back press was handled, so it does not pop the
            // page a second time.
            return true;
        }

        public void GoNew(Object sender, EventArgs args)
        {
            CPGlobals.Click();
            // Go to the transaction details entry page
            _navigating = true;
            var stack = base.Navigation.NavigationStack;
            _reloadneeded = true;
            // The last entry of NavigationStack is the top page; the check keeps a second
            // B3_NewPage from being pushed on top of an open one.
            if (stack[stack.Count - 1].GetType() != typeof(B3_NewPage))
            {
                base.Navigation.PushAsync(new B3_NewPage(_location.Id));
            }
            _navigating = false;
        }

        public void GoLoss(Object sender, EventArgs args)
        {
            CPGlobals.Click();

            if (_viewmodel.SelectedItem == null) return;
            // A loss needs a selected item whose downloaded record has a non-empty TrackId;
            // otherwise nothing happens.
            if (_viewmodel.SelectedItem.AsDownloaded.TrackId.Length <= 0) return;

            // Go to the transaction details entry page
            _navigating = true;
            var stack = base.Navigation.NavigationStack;
            if (stack[stack.Count - 1].GetType() != typeof(B3_LossPage))
            {
                base.Navigation.PushAsync(new B3_LossPage(_viewmodel.SelectedItem.AsDownloaded.Id));
            }
            _navigating = false;
        }

        public void GoAdjust(Object sender, EventArgs args)
        {
            CPGlobals.Click();

            if (_viewmodel.SelectedItem == null) return;
            // A new record is reopened in B3_NewPage with the record itself, instead of going to
            // the adjustment page, which gets only the record's Id.
            if (_viewmodel.SelectedItem.AsDownloaded.IsNewInventoryRecord)
            {
                // New records do not 'need' adjustment
                _navigating = true;
                var stack = base.Navigation.NavigationStack;
                if (stack[stack.Count - 1].GetType() != typeof(B3_NewPage))
                {
                    base.Navigation.PushAsync(new B3_NewPage(_viewmodel.SelectedItem.AsDownloaded));
                }
                _navigating = false;
            }
            else
            {
                // Go to the transaction details entry page
                _navigating = true;
                var stack = base.Navigation.NavigationStack;
                if (stack[stack.Count - 1].GetType() != typeof(B3_AdjustmentPage))
                {
                    base.Navigation.PushAsync(new B3_AdjustmentPage(_viewmodel.SelectedItem.AsDownloaded.Id));
                }
                _navigating = false;
            }
        }

        public void GoMove(Object sender, EventArgs args)
        {
            CPGlobals.Click();

            if (_viewmodel.SelectedItem == null) return;

            // Go to the transaction details entry page
            _navigating = true;
            var stack = base.Navigation.NavigationStack;
            if (stack[stack.Count - 1].GetType() != typeof(B3_MovePage))
            {
                base.Navigation.PushAsync(new B3_MovePage(_viewmodel.SelectedItem.AsDownloaded));
            }
            _navigating = false;
        }

        public void GoSummary(Object sender, EventArgs args)
        {
            if (!_navigating)
            {
                // With no selection, the details page is not opened; it is given the TrackId
                // rather than the record's Id.
                if (_viewmodel.SelectedItem == null) return;

                _navigating = true;
                var stack = base.Navigation.NavigationStack;
                if (stack[stack.Count - 1].GetType() != typeof(B4_DetailsPage))
                {
                    base.Navigation.PushAsync(new B4_DetailsPage(_viewmodel.SelectedItem.AsDownloaded.TrackId));
                }
                _navigating = false;
            }
        }
    }
}
