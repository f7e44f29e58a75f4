/*
 * Records a "Loss" transaction for the item id passed in, through a B3_TransactionViewModel
 * created with the "Loss" type and bound to the page. A reason is picked from the repository's
 * reason list on a shared chooser page, and the chosen code is written back to the view model.
 * Back saves first and leaves the page only if the save succeeds. Cancel discards the changes
 * through the view model and always leaves.
 */
using System;

using Xamarin.Forms;
using Acr.UserDialogs;

using GalleDor.InventoryLib;

namespace GalleDor
{
    public partial class B3_LossPage : ContentPage
    {
        B3_TransactionViewModel _viewmodel;
        
        /// <summary>
        /// The chooser page and its view model are built once here and reused on every tap, so the
        /// filter has to be reset before each use.
        /// </summary>
        ChooseAStringPage _chooseReasonPage;
        ChooseAStringViewModel _chooseReasonVM;
        TapGestureRecognizer _reasonTapped;
        /// <summary>
        /// Blocks a second tap from opening the chooser again while the first await is still
        /// pending.
        /// </summary>
        bool _navigating;

        public B3_LossPage(int fromid)
        {
            InitializeComponent();
            _navigating = false;

            _viewmodel = new B3_TransactionViewModel(fromid, "Loss");
            this.BindingContext = _viewmodel;

            NameValueList reasons = CPGlobals.ReasonRepository.GetReasonList();
            // The "None" entry goes after the repository's reasons, and its code is a single
            // space, so picking it sets Reason to " " rather than null.
            CodeNamePair none = new CodeNamePair();
            none.Code = " ";
            none.DisplayName = "None";
            reasons.Add(none);

            _chooseReasonVM = new ChooseAStringViewModel(reasons);
            _chooseReasonVM.ScreenTitle = "Choose a Reason";
            _chooseReasonPage = new ChooseAStringPage(Navigation, _chooseReasonVM);

            _reasonTapped = new TapGestureRecognizer();
            _reasonTapped.Tapped += async (sender, e) => {
                try
                {
                    // Failures in hiding the keyboard or playing the click are ignored so the
                    // chooser still opens.
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    CPGlobals.Click();
                }
                catch (Exception)
                {
                }
                if (!_navigating)
                {
                    _navigating = true;
                    _chooseReasonVM.FilterString = "";
                    // A null result means nothing was chosen, and Reason keeps its old value.
                    CodeNamePair chosen = await _chooseReasonPage.ChooseAString(null);
                    if (chosen != null)
                    {
                        _viewmodel.Reason = chosen.Code;
                    }
                    _navigating = false;
                }
            };
            // One recognizer serves both the label and the arrow, so tapping either one behaves
            // the same.
            LossReasonLabel.GestureRecognizers.Add(_reasonTapped);
            LossReasonArrow.GestureRecognizers.Add(_reasonTapped);

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void GoSave(object sender, EventArgs args)
        {
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {
            }

            savetherecord();
        }

        public bool savetherecord()
        {
            // Save returns the name of the field that failed, or null or empty on success; the
            // alert shows the view model's ErrorMessage rather than that name.
            string failedField = _viewmodel.Save();
            if (!String.IsNullOrEmpty(failedField))
            {
                UserDialogs.Instance.Alert(_viewmodel.ErrorMessage, "Error!", null);
                return false;
            }
            return true;
        }

        void GoBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {
            }
            // The method always returns true, so the platform never pops the page itself. The page
            // is popped only after a successful save, and a failed save keeps the user here with
            // the alert.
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
            // Cancel is followed by a pop without Save, so unsaved edits are dropped.
            _viewmodel.Cancel();
            Navigation.PopAsync();
        }
    }
}
