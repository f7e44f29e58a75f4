/*
 * Runs the screen for entering an adjustment transaction, built around a B3_TransactionViewModel
 * created in "Adj" mode and used as the page's BindingContext. The constructor wires tap
 * recognizers so that labels and arrows open reusable pick-a-string pages for location, reason,
 * locseg and category, and each chosen code is written back into the viewmodel. Date taps ask the
 * viewmodel for a default date and then focus the matching picker. Save and back both go through
 * savetherecord, so back only leaves the page after a successful save, while cancel calls the
 * viewmodel's Cancel and pops without saving.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using GalleDor.InventoryLib;

namespace GalleDor
{
    public partial class B3_AdjustmentPage : ContentPage
    {
        /// <summary>
        /// Holds every value the page edits; the chooser, date, toggle and save handlers all read
        /// or write it.
        /// </summary>
        B3_TransactionViewModel _viewmodel;

        /// <summary>
        /// Each chooser page and its viewmodel are built once in the constructor and reused on
        /// every tap, so state such as the filter persists between uses unless reset.
        /// </summary>
        ChooseAStringPage _chooseLocationPage;
        ChooseAStringViewModel _chooseLocationVM;
        TapGestureRecognizer _locationTapped;

        ChooseAStringPage _chooseReasonPage;
        ChooseAStringViewModel _chooseReasonVM;
        TapGestureRecognizer _reasonTapped;

        ChooseAStringPage _chooseLocsegPage;
        ChooseAStringViewModel _chooseLocsegVM;
        TapGestureRecognizer _locsegTapped;

        ChooseAStringPage _chooseCategoryPage;
        ChooseAStringViewModel _chooseCategoryVM;
        TapGestureRecognizer _categoryTapped;


        TapGestureRecognizer _plantdateTapped;
        TapGestureRecognizer _selldateTapped;
        TapGestureRecognizer _adjtoggleTapped;

        /// <summary>
        /// Shared by the four chooser handlers: it is true while any chooser is awaiting a pick, so
        /// a second tap on any of them does nothing until the first returns. The date and toggle
        /// handlers do not check it.
        /// </summary>
        bool _navigating;
        public B3_AdjustmentPage(int fromid)
        {
            InitializeComponent();

            _navigating = false;
            _viewmodel = new B3_TransactionViewModel(fromid, "Adj");
            BindingContext = _viewmodel;
            // Appends a "None" entry whose code is a single space so the user can pick an empty
            // choice; this same instance is also added to the reason, locseg and category lists.
            NameValueList locationList = CPGlobals.LocationRepository.GetLocationList();
            CodeNamePair none = new CodeNamePair();
            none.Code = " ";
            none.DisplayName = "None";
            locationList.Add(none);
            _chooseLocationVM = new ChooseAStringViewModel(locationList);
            _chooseLocationVM.ScreenTitle = "Choose a Location";
            _chooseLocationPage = new ChooseAStringPage(Navigation, _chooseLocationVM);
            _locationTapped = new TapGestureRecognizer();
            // Click and keyboard-hide run in a try that swallows errors, so a failing keyboard
            // helper never blocks the chooser from opening.
            _locationTapped.Tapped += async (sender, e) =>
            {
                try
                {
                    CPGlobals.Click();
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                }
                catch (Exception) { }
                // only respond if this page is active
                if (_navigating == false)
                {
                    _navigating = true;
                    // Clears any search text left from the last visit so the full list shows
                    // again.
                    _chooseLocationVM.FilterString = "";
                    // A null result means nothing was chosen, and LocationStr keeps its previous
                    // value.
                    CodeNamePair chosen = await _chooseLocationPage.ChooseAString(null);
                    if (chosen != null)
                    {
                        _viewmodel.LocationStr = chosen.Code;
                    }
                    _navigating = false;
                }
            };

            // The label and its arrow share one recognizer, so tapping either opens the same
            // chooser.
            LocationLabel.GestureRecognizers.Add(_locationTapped);
            LocationArrow.GestureRecognizers.Add(_locationTapped);

            // Builds the reason chooser the same way as the location chooser, and a pick sets
            // Reason to the chosen code.
            NameValueList reasonList = CPGlobals.ReasonRepository.GetReasonList();
            reasonList.Add(none);
            _chooseReasonVM = new ChooseAStringViewModel(reasonList);
            _chooseReasonVM.ScreenTitle = "Choose a Reason";
            _chooseReasonPage = new ChooseAStringPage(Navigation, _chooseReasonVM);
            _reasonTapped = new TapGestureRecognizer();
            _reasonTapped.Tapped += async (sender, e) =>
            {
                try
                {
                    CPGlobals.Click();
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                }
                catch (Exception) { }
                // only respond if this page is active
                if (_navigating == false)
                {
                    _navigating = true;
                    _chooseReasonVM.FilterString = "";
                    CodeNamePair chosen = await _chooseReasonPage.ChooseAString(null);
                    if (chosen != null)
                    {
                        _viewmodel.Reason = chosen.Code;
                    }
                    _navigating = false;
                }
            };

            ReasonLabel.GestureRecognizers.Add(_reasonTapped);
            ReasonArrow.GestureRecognizers.Add(_reasonTapped);

            // Builds the locseg chooser the same way, and a pick sets Locseg.
            NameValueList locsegList = CPGlobals.LocsegRepository.GetLocsegList();
            locsegList.Add(none);
            _chooseLocsegVM = new ChooseAStringViewModel(locsegList);
            _chooseLocsegVM.ScreenTitle = "Choose a Locseg";
            _chooseLocsegPage = new ChooseAStringPage(Navigation, _chooseLocsegVM);
            _locsegTapped = new TapGestureRecognizer();
            _locsegTapped.Tapped += async (sender, e) =>
            {
                try
                {
                    CPGlobals.Click();
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();

                }
                catch (Exception) { }
                // only respond if this page is active
                if (_navigating == false)
                {
                    _navigating = true;
                    _chooseLocsegVM.FilterString = "";
                    CodeNamePair chosen = await _chooseLocsegPage.ChooseAString(null);
                    if (chosen != null)
                    {
                        _viewmodel.Locseg = chosen.Code;
                    }
                    _navigating = false;
                }
            };
            LocsegLabel.GestureRecognizers.Add(_locsegTapped);
            LocsegArrow.GestureRecognizers.Add(_locsegTapped);

            NameValueList categoryList = CPGlobals.CategoryRepository.GetCategoryList();
            categoryList.Add(none);
            _chooseCategoryVM = new ChooseAStringViewModel(categoryList);
            _chooseCategoryVM.ScreenTitle = "Choose a Category";
            _chooseCategoryPage = new ChooseAStringPage(Navigation, _chooseCategoryVM);
            _categoryTapped = new TapGestureRecognizer();
            _categoryTapped.Tapped += async (sender, e) =>
            {
                try
                {
                    // The order here is keyboard-hide first, then Click, so if HideKeyboard
                    // throws, the click is skipped for this handler.
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    CPGlobals.Click();

                }
                catch (Exception) { }
                // only respond if this page is active
                if (_navigating == false)
                {
                    _navigating = true;
                    _chooseCategoryVM.FilterString = "";
                    CodeNamePair chosen = await _chooseCategoryPage.ChooseAString(null);
                    if (chosen != null)
                    {
                        // Category is stored by Id rather than by code, so the chosen code is
                        // looked up first, and when FindCategory returns null, CategoryId is set
                        // to -1.
                        GalleDor.InventoryLib.Category category = CPGlobals.CategoryRepository.FindCategory(chosen.Code);
                        if (category != null)
                        {
                            _viewmodel.CategoryId = category.Id;
                        }
                        else
                        {
                            _viewmodel.CategoryId = -1;
                        }
                    }
                    _navigating = false;
                }
            };

            CategoryLabel.GestureRecognizers.Add(_categoryTapped);
            CategoryArrow.GestureRecognizers.Add(_categoryTapped);

            _plantdateTapped = new TapGestureRecognizer();
            _plantdateTapped.Tapped += async (sender, e) =>
            {
                try
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    CPGlobals.Click();

                }
                catch (Exception) { }
                // Opening the date picker is left to PlantDateTapped, which only acts while no
                // plant date is shown.
                PlantDateTapped();
            };
            PlantDateView.GestureRecognizers.Add(_plantdateTapped);

            _selldateTapped = new TapGestureRecognizer();
            _selldateTapped.Tapped += async (sender, e) =>
            {
                try
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    CPGlobals.Click();

                }
                catch (Exception) { }
                SellDateTapped();
            };
            SellDateView.GestureRecognizers.Add(_selldateTapped);

            // One recognizer is attached to two toggle buttons and two labels, so tapping any of
            // the four flips the adjust panel.
            _adjtoggleTapped = new TapGestureRecognizer();
            _adjtoggleTapped.Tapped += async (sender, e) =>
            {
                try
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    CPGlobals.Click();

                }
                catch (Exception) { }
                _viewmodel.ToggleAdjustPanel();
            };
            ToggleButton.GestureRecognizers.Add(_adjtoggleTapped);
            AdjustLabel.GestureRecognizers.Add(_adjtoggleTapped);
            ToggleButtonb.GestureRecognizers.Add(_adjtoggleTapped);
            AdjustLabelb.GestureRecognizers.Add(_adjtoggleTapped);

            // Hide the navigation bar as the title is on the content page
            NavigationPage.SetHasNavigationBar(this, false);
        }
        /// <summary>
        /// Only acts while the plant date is hidden. SetDefaultPlantDate returns an empty string on
        /// success, and the picker is then focused so it opens; any other text is shown as an error
        /// and the picker stays closed.
        /// </summary>
        private void PlantDateTapped()
        {
            if (!_viewmodel.IsPlantDateVisible)
            {
                string result = _viewmodel.SetDefaultPlantDate();
                if (result.Length > 0)
                {
                    UserDialogs.Instance.Alert(result, "Error!", null);
                }
                else
                {
                    PlantDatePicker.Focus();
                }
            }
        }
        /// <summary>
        /// Hands the picker's loss of focus to the viewmodel, which decides what happens to the
        /// plant date after editing.
        /// </summary>
        void PlantDateUnfocused(object sender, EventArgs e)
        {
            _viewmodel.PlantDateUnfocused();
        }
        /// <summary>
        /// Works like PlantDateTapped, but for the sell date and its picker.
        /// </summary>
        private void SellDateTapped()
        {
            if (!_viewmodel.IsSellDateVisible)
            {
                string result = _viewmodel.SetDefaultSellDate();
                if (result.Length > 0)
                {
                    UserDialogs.Instance.Alert(result, "Error!", null);
                }
                else
                {
                    SellDatePicker.Focus();
                }
            }
        }
        void SellDateUnfocused(object sender, EventArgs e)
        {
            _viewmodel.SellDateUnfocused();
        }

        /// <summary>
        /// Save button handler; the returned success flag is not used, because a failure already
        /// shows its own alert.
        /// </summary>
        public void GoSave(object sender, EventArgs args)
        {
            try
            {
                CPGlobals.Click();
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception) { }
            savetherecord();
        }
        /// <summary>
        /// Save returns null or empty on success; otherwise it returns a key naming the failed
        /// field. The alert shows the viewmodel's ErrorMessage rather than that key, and only the
        /// "Location" key moves focus, to LocationLabel. Returns true only when the save succeeded.
        /// </summary>
        public bool savetherecord()
        {
            string result = _viewmodel.Save();
            if (!string.IsNullOrEmpty(result))
            {
                UserDialogs.Instance.Alert(_viewmodel.ErrorMessage, "Error!", null);

                if (result == "Location")
                {
                    LocationLabel.Focus();
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Routes the on-screen back control through OnBackButtonPressed so it behaves exactly like
        /// the hardware back button.
        /// </summary>
        private void GoBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            OnBackButtonPressed();
        }

        /// <summary>
        /// Always returns true, so the platform never pops the page on its own. The page pops
        /// itself only when savetherecord succeeds; on a failed save the user stays on the page
        /// with the error shown.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception) { }
            if (savetherecord())
            {
                Navigation.PopAsync();
            }
            return true;
        }

        /// <summary>
        /// Leaves the page without saving: the viewmodel's Cancel runs first and the page is then
        /// popped regardless of its outcome.
        /// </summary>
        private void CancelBack(object sender, EventArgs e)
        {
            try
            {
                CPGlobals.Click();
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception) { }
            _viewmodel.Cancel();
            Navigation.PopAsync();
        }
        /// <summary>
        /// Event handler that toggles the same panel as the tap recognizer, for controls wired to
        /// it directly.
        /// </summary>
        private void ToggleAdjustPanel(object sender, EventArgs e)
        {
            _viewmodel.ToggleAdjustPanel();
        }
    }
}
