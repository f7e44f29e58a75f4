/*
 * Sets up a page for entering a new inventory record, opened either from a Prdtl2 or from a
 * location id. Both constructors look up a Location, build a B3__NewInventoryViewModel, copy the
 * location's Id into it and then call Initialize. Initialize binds the view model and adds tap
 * recognizers to label/arrow pairs; each tap opens a chooser page and writes the picked value back
 * into the view model. A shared _navigating flag stops a second chooser from opening while one is
 * still being awaited. Leaving through back first requires the view model's Save to return no
 * error message, while CancelBack pops without saving.
 */
using System;
using Xamarin.Forms;
using GalleDor.InventoryLib;
using static GalleDor.InventoryLib.Repository;
using Acr.UserDialogs;
using System.Threading;
using System.Threading.Tasks;

namespace GalleDor
{
    public partial class B3_NewPage : ContentPage
    {
        /// <summary>
        /// Looked up in the constructor; only its Id is handed on, to the view model's LocationId.
        /// </summary>
        Location _location;

        /// <summary>
        /// The location comes from the Prdtl2's SourceId; its result is dereferenced at once, so
        /// that id must resolve to a location.
        /// </summary>
        public B3_NewPage(Prdtl2 toPrdtl2)
        {
            _location = LocationDB.GetLocation(toPrdtl2.SourceId);

            // The view model must exist before Initialize, which makes it the BindingContext and
            // reads it from every tap handler.
            _viewmodel = new B3__NewInventoryViewModel(toPrdtl2);
            _viewmodel.LocationId = _location.Id;

            Initialize();
        }

        /// <summary>
        /// Same sequence as the Prdtl2 constructor, except the location id is given directly and
        /// also passed to the view model.
        /// </summary>
        public B3_NewPage(int locationid)
        {
            _location = LocationDB.GetLocation(locationid);

            _viewmodel = new B3__NewInventoryViewModel(locationid);
            _viewmodel.LocationId = _location.Id;

            Initialize();
        }


        /// <summary>
        /// Single guard shared by all five chooser handlers: set before the await and cleared after
        /// it, so any tap during a pending choice is ignored. Every exit path must clear it, or all
        /// choosers stay blocked.
        /// </summary>
        private Boolean _navigating;
        B3__NewInventoryViewModel _viewmodel;
        /// <summary>
        /// Built once in Initialize and reused on every location tap; only the filter is reset
        /// between uses.
        /// </summary>
        ChooseAStringPage _chooseLocationPage;
        ChooseAStringViewModel _chooseLocationVM;
        TapGestureRecognizer _locationTapped;
        TapGestureRecognizer _productTapped;
        TapGestureRecognizer _plantTapped;

        /// <summary>
        /// Builds the chooser lists and pages, then attaches one recognizer to each label and its
        /// arrow so that either one triggers the same handler.
        /// </summary>
        private void Initialize()
        {
            // Must run first so that the named XAML elements, such as LocationLabel, exist before
            // recognizers are added to them.
            InitializeComponent();

            _navigating = false;
            BindingContext = _viewmodel;

            // LOCATION TAPPED
            NameValueList locationList = LocationDB.GetLocationListWithout("");
            // The same "None" entry, with code " ", is appended to the location, production type,
            // locseg and category lists, so picking None yields that code.
            CodeNamePair none = new CodeNamePair();
            none.Code = " ";
            none.DisplayName = "None";
            locationList.Add(none);
            _chooseLocationVM = new ChooseAStringViewModel(locationList);
            _chooseLocationVM.ScreenTitle = "Choose a Location";

            _chooseLocationPage = new ChooseAStringPage(Navigation, _chooseLocationVM);

            _locationTapped = new TapGestureRecognizer();
            _locationTapped.Tapped += async (object sender, EventArgs e) =>
            {
                // Hiding the keyboard and the click are wrapped in a try with the error discarded,
                // so a failure there never stops the tap from opening the chooser.
                try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); CPGlobals.Click(); }
                catch (Exception) { }

                if (!_navigating)
                {
                    _navigating = true;
                    _chooseLocationVM.FilterString = "";

                    // A null result means nothing was chosen; LocationStr then keeps its previous
                    // value.
                    CodeNamePair chosenLocation = await _chooseLocationPage.ChooseAString(null);
                    if (chosenLocation != null)
                    {
                        _viewmodel.LocationStr = chosenLocation.Code;
                    }

                    _navigating = false;
                }
            };

            LocationLabel.GestureRecognizers.Add(_locationTapped);
            LocationArrow.GestureRecognizers.Add(_locationTapped);


            // PRODUCT TAPPED
            _productTapped = new TapGestureRecognizer();
            _productTapped.Tapped += async (object sender, EventArgs e) =>
            {
                try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); CPGlobals.Click(); }
                catch (Exception) { }

                if (!_navigating)
                {
                    // The loading dialog's cancel action calls this source's Cancel, so a user
                    // cancel shows up as IsCancellationRequested once the download returns.
                    CancellationTokenSource cancelTokenSrc = new CancellationTokenSource();
                    _navigating = true;
                    // The using block disposes the loading dialog when the block exits, including
                    // on the early return after a cancel.
                    using (IProgressDialog loading = UserDialogs.Instance.Loading("Downloading Products", cancelTokenSrc.Cancel, null, true))
                    {
                        // The download runs on a worker thread and the handler awaits it, so the
                        // product chooser opens only after the download has finished.
                        await Task.Run(() => ProductDB.DownloadProductsForPlant_BG(_viewmodel.Plant, cancelTokenSrc));
                        if (cancelTokenSrc.IsCancellationRequested)
                        {
                            Acr.UserDialogs.UserDialogs.Instance.Alert("Cancelled", "Download");
                            // Cleared here because the return skips the reset at the end of the
                            // handler.
                            _navigating = false;
                            return;
                        }
                    }

                    // The chooser receives the current plant and product. Unlike the location
                    // chooser, a null result clears ProductId to -1.
                    Product product = await ChooseAProductPage.ChooseAProduct(Navigation, _viewmodel.Plant, _viewmodel.Product);
                    if (product != null)
                    {
                        _viewmodel.ProductId = product.Id;
                    }
                    else
                    {
                        // The assignment is skipped when ProductId is already -1.
                        if (_viewmodel.ProductId != -1)
                        { _viewmodel.ProductId = -1; }
                    }

                    _navigating = false;
                }

            };

            ProductLabel.GestureRecognizers.Add(_productTapped);
            ProductArrow.GestureRecognizers.Add(_productTapped);


            // PLANT TAPPED
            _plantTapped = new TapGestureRecognizer();
            _plantTapped.Tapped += async (object sender, EventArgs e) =>
            {
                try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); CPGlobals.Click(); }
                catch (Exception) { }

                if (!_navigating)
                {
                    _navigating = true;

                    // Awaited like the others; a null plant sets PlantId to -1.
                    Plant plant = await ChooseAPlantPage.ChooseAPlant(Navigation);
                    if (plant != null)
                    {
                        _viewmodel.PlantId = plant.Id;
                    }
                    else
                    {
                        _viewmodel.PlantId = -1;
                    }

                    _navigating = false;
                }
            };

            PlantLabel.GestureRecognizers.Add(_plantTapped);
            PlantArrow.GestureRecognizers.Add(_plantTapped);


            //Choose Productions Type
            NameValueList productionTypeList = ProductionTypeDB.GetProductionTypeList();
            productionTypeList.Add(none);
            _choosePntVM = new ChooseAStringViewModel(productionTypeList);
            _choosePntVM.ScreenTitle = "Choose a Production Type";

            _choosePntPage = new ChooseAStringPage(Navigation, _choosePntVM);

            _pntTapped = new TapGestureRecognizer();
            _pntTapped.Tapped += async (object sender, EventArgs e) =>
            {
                try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); CPGlobals.Click(); }
                catch (Exception) { }

                if (!_navigating)
                {
                    _navigating = true;
                    _choosePntVM.FilterString = "";
                    CodeNamePair chosenType = await _choosePntPage.ChooseAString(null);
                    if (chosenType != null)
                    {
                        // The chosen code is mapped back to a ProductionType. A code with no match
                        // sets -1, while a null choice leaves ProductionTypeId unchanged.
                        ProductionType productionType = ProductionTypeDB.FindProductionType(chosenType.Code);
                        if (productionType != null)
                        {
                            _viewmodel.ProductionTypeId = productionType.Id;
                        }
                        else
                        {
                            _viewmodel.ProductionTypeId = -1;
                        }
                    }

                    _navigating = false;
                }
            };

            PntLabel.GestureRecognizers.Add(_pntTapped);
            PntArrow.GestureRecognizers.Add(_pntTapped);



            //locseg TAPPED
            NameValueList locsegList = LocsegDB.GetLocsegList();
            locsegList.Add(none);
            _chooseLocsegVM = new ChooseAStringViewModel(locsegList);
            _chooseLocsegVM.ScreenTitle = "Choose a Locseg";

            _chooseLocsegPage = new ChooseAStringPage(Navigation, _chooseLocsegVM);

            _locsegTapped = new TapGestureRecognizer();
            _locsegTapped.Tapped += async (object sender, EventArgs e) =>
            {
                try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); CPGlobals.Click(); }
                catch (Exception) { }
                if (!_navigating)
                {
                    _navigating = true;
                    _chooseLocsegVM.FilterString = "";
                    CodeNamePair chosenLocseg = await _chooseLocsegPage.ChooseAString(null);
                    if (chosenLocseg != null)
                    {

                        // Locseg keeps the raw chosen code with no lookup, so None stores " ".
                        _viewmodel.Locseg = chosenLocseg.Code;
                    }

                    _navigating = false;
                }
            };

            LocsegLabel.GestureRecognizers.Add(_locsegTapped);
            LocsegArrow.GestureRecognizers.Add(_locsegTapped);

            NameValueList categoryList = CategoryDB.GetCategoryList();
            categoryList.Add(none);
            _chooseCategoryVM = new ChooseAStringViewModel(categoryList);
            _chooseCategoryVM.ScreenTitle = "Choose a Category";

            _chooseCategoryPage = new ChooseAStringPage(Navigation, _chooseCategoryVM);

            _categoryTapped = new TapGestureRecognizer();
            _categoryTapped.Tapped += async (object sender, EventArgs e) =>
            {
                try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); CPGlobals.Click(); }
                catch (Exception) { }

                if (!_navigating)
                {
                    _navigating = true;
                    _chooseCategoryVM.FilterString = "";
                    CodeNamePair chosenCategory = await _chooseCategoryPage.ChooseAString(null);
                    if (chosenCategory != null)
                    {
                        // Same mapping as production type: an unmatched code gives -1, and a null
                        // choice changes nothing.
                        Category cat = CategoryDB.FindCategory(chosenCategory.Code);
                        if (cat != null)
                        {
                            _viewmodel.CategoryId = cat.Id;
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

            //set up date events
            _plantdateTapped = new TapGestureRecognizer();
            // The date handlers do not check or set _navigating; they call the tap methods
            // directly.
            _plantdateTapped.Tapped += async (object sender, EventArgs e) =>
            {
                try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); CPGlobals.Click(); }
                catch (Exception) { }
                PlantDateTapped();
            };

            PlantDateView.GestureRecognizers.Add(_plantdateTapped);

            _selldateTapped = new TapGestureRecognizer();
            _selldateTapped.Tapped += async (object sender, EventArgs e) =>
            {
                try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); CPGlobals.Click(); }
                catch (Exception) { }
                SellDateTapped();
            };
            SellDateView.GestureRecognizers.Add(_selldateTapped);

            // The system navigation bar is hidden; back, save and cancel are driven by this page's
            // own handlers.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        TapGestureRecognizer _pntTapped;
        ChooseAStringPage _choosePntPage;
        ChooseAStringViewModel _choosePntVM;

        TapGestureRecognizer _locsegTapped;
        ChooseAStringPage _chooseLocsegPage;
        ChooseAStringViewModel _chooseLocsegVM;
        TapGestureRecognizer _categoryTapped;
        ChooseAStringPage _chooseCategoryPage;
        ChooseAStringViewModel _chooseCategoryVM;

        TapGestureRecognizer _plantdateTapped;
        TapGestureRecognizer _selldateTapped;

        /// <summary>
        /// Returns true only when Save returns null or an empty string; any other text is shown in
        /// an alert and the record counts as unsaved.
        /// </summary>
        public Boolean savetherecord()
        {
            string errmess = _viewmodel.Save();
            if (!String.IsNullOrEmpty(errmess))
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(errmess, "Error!");
                return false;
            }
            else
            {
                return true;
            }
        }

        private void PlantDateTapped()
        {
            // The picker is only set up when the view model reports the plant date as not visible
            // yet. The earliest allowed date is January 1 of last year: if today is in year Y, the
            // minimum is 1 Jan of Y-1.
            if (!_viewmodel.IsPlantDateVisible)
            {
                int yearnow = DateTime.Today.Year;
                DateTime startOfSearch = new DateTime(yearnow - 1, 1, 1);

                PlantDatePicker.MinimumDate = startOfSearch;

                // Focusing the picker opens it; its unfocus is forwarded to the view model by
                // PlantDateUnfocused.
                this.PlantDatePicker.Focus();

            }
        }

        private void PlantDateUnfocused(object sender, EventArgs e)
        {
            _viewmodel.PlantDateUnfocused();
        }

        private void SellDateTapped()
        {
            if (!_viewmodel.IsSellDateVisible)
            {
                // The view model fills in a default sell date and returns an error message;
                // non-empty text is shown and the picker is not opened.
                string errmess = _viewmodel.SetDefaultSellDate();
                if (errmess.Length > 0)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(errmess, "Error!");
                    return;
                }

                this.SellDatePicker.Focus();

            }
        }
        private void SellDateUnfocused(object sender, EventArgs e)
        {
            _viewmodel.SellDateUnfocused();
        }

        /// <summary>
        /// The save result is ignored here, so the page stays open whether or not the save
        /// succeeded.
        /// </summary>
        private void GoSave(object sender, EventArgs e)
        {
            try { CPGlobals.Click(); DependencyService.Get<IKeyboardHelper>().HideKeyboard(); }
            catch (Exception) { }
            savetherecord();
        }
        private void GoBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            // Routes the on-screen back through the same path as the hardware back, so both
            // require a successful save before leaving.
            OnBackButtonPressed();
        }

        /// <summary>
        /// Always returns true so the platform does not pop the page itself. The page pops only
        /// after savetherecord succeeds; otherwise it stays open with the error alert showing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try { DependencyService.Get<IKeyboardHelper>().HideKeyboard(); }
            catch (Exception) { }
            if (savetherecord())
            {
                Navigation.PopAsync();
            }
            return true;
        }
        /// <summary>
        /// Leaves the page without calling Save, so unsaved entries are dropped.
        /// </summary>
        private void CancelBack(object sender, EventArgs e)
        {
            try { CPGlobals.Click(); DependencyService.Get<IKeyboardHelper>().HideKeyboard(); }
            catch (Exception) { }
            Navigation.PopAsync();
        }
    }
}
