using System;

using Xamarin.Forms;
using Acr.UserDialogs;

using GalleDor.InventoryLib;

namespace GalleDor
{
    public partial class B3_MovePage : ContentPage
    {
        B3_TransactionViewModel _viewmodel;

        ChooseAStringPage _chooseLocationPage;
        ChooseAStringViewModel _chooseLocationVM;
        TapGestureRecognizer _locationTapped;
        bool _navigating;

        /// <summary>
        /// Screen for moving stock of the downloaded record to another location. Leaving by the
        /// back button saves, while Cancel discards.
        /// </summary>
        public B3_MovePage(Prdtl2 fromPrdtl2)
        {
            InitializeComponent();
            _navigating = false;

            _viewmodel = new B3_TransactionViewModel(fromPrdtl2.Id, "Move");
            this.BindingContext = _viewmodel;

            // The record's own location is left out: the stock moves elsewhere.
            NameValueList locationList = CPGlobals.LocationRepository.GetLocationListWithout(fromPrdtl2.Source);
            _chooseLocationVM = new ChooseAStringViewModel(locationList);
            _chooseLocationVM.ScreenTitle = "Choose a Location";
            _chooseLocationPage = new ChooseAStringPage(Navigation, _chooseLocationVM);

            _locationTapped = new TapGestureRecognizer();
            _locationTapped.Tapped += async (sender, e) => {
                try
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    CPGlobals.Click();
                }
                catch (Exception)
                {
                }
                if (!_navigating)
                {
                    _navigating = true;
                    _chooseLocationVM.FilterString = "";
                    CodeNamePair chosen = await _chooseLocationPage.ChooseAString(null);
                    // A null result means nothing was chosen, and the current location is kept.
                    if (chosen != null)
                    {
                        _viewmodel.LocationStr = chosen.Code;
                    }
                    _navigating = false;
                }
            };
            LocationLabel.GestureRecognizers.Add(_locationTapped);
            LocationArrow.GestureRecognizers.Add(_locationTapped);

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void GoSave(object sender, EventArgs args)
        {
            try
            {
                CPGlobals.Click();
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {
            }
            savetherecord();
        }

        /// <summary>
        /// Returns false and shows the view model's ErrorMessage when Save names a field; a
        /// missing location also moves the focus to it.
        /// </summary>
        public bool savetherecord()
        {
            string failedField = _viewmodel.Save();
            if (!String.IsNullOrEmpty(failedField))
            {
                UserDialogs.Instance.Alert(_viewmodel.ErrorMessage, "Error!", null);
                if (failedField == "Location")
                {
                    LocationLabel.Focus();
                }
                return false;
            }
            return true;
        }

        void GoBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            OnBackButtonPressed();
        }

        /// <summary>
        /// Always returns true, so the system never pops the page itself; it is popped only after
        /// a successful save.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {
            }
            if (savetherecord())
            {
                Navigation.PopAsync();
            }
            return true;
        }

        void CancelBack(object sender, EventArgs e)
        {
            try
            {
                CPGlobals.Click();
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {
            }
            _viewmodel.Cancel();
            Navigation.PopAsync();
        }
    }
}
