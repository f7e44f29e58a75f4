/*
 * Shows every Prdtl2 record in a list on a debug page, each row drawn by a cell built in code. The
 * view model reads all records once when it is constructed. The page sets it as the binding
 * context and gives the itemList view a cell template. Each cell binds its labels to record
 * properties in a three-row, six-column grid. When a record is bound, the cell also queries
 * TransactionDB to show the id of a related transaction, or "none" when the record has no
 * transactions.
 */
using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static GalleDor.InventoryLib.Repository;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// Holds a snapshot of the records for the page; it raises no change notifications of its own.
    /// </summary>
    public class DebugPrdtl2PageViewModel
    {
        //list of prdtl2 records
        private List<Prdtl2> _items;

        /// <summary>
        /// Read-only, so bindings can read the list but never replace it; it returns the same
        /// instance held in _items.
        /// </summary>
        public List<Prdtl2> Prdtl2List
        {
            get { return _items; }
        }

        /// <summary>
        /// Records are read once when the page is built. A plain List is not observable, so later
        /// changes are not shown.
        /// </summary>
        public DebugPrdtl2PageViewModel()
        {
            _items = GalleDor.InventoryLib.Repository.Prdtl2DB.GetAllPrdtl2s();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebugPrdtl2Page : ContentPage
    {

        DebugPrdtl2PageViewModel _viewmodel;

        public DebugPrdtl2Page()
        {
            // Must run before itemList is touched, because the generated InitializeComponent is
            // what assigns the named elements from the page's markup.
            InitializeComponent();

            _viewmodel = new DebugPrdtl2PageViewModel();
            // Bindings on the page resolve against the view model from here on.
            BindingContext = _viewmodel;

            // A template built from a type creates a new DebugPrdtl2Cell for each row; the list
            // sets the row's Prdtl2 as the cell's BindingContext, which triggers the cell's lookup
            // logic.
            itemList.ItemTemplate = new DataTemplate(typeof(DebugPrdtl2Cell));
            // With the navigation bar hidden, GoBack and the hardware back button are the ways off
            // this page.
            NavigationPage.SetHasNavigationBar(this, false);

        }

        /// <summary>
        /// Plays the shared click feedback, then reuses the back-button override so both routes
        /// leave the page the same way.
        /// </summary>
        private void GoBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            OnBackButtonPressed();
        }

        /// <summary>
        /// Returning true marks the back press as handled so the platform takes no back action of
        /// its own. PopAsync is not awaited, so this returns before the pop completes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            return true;
        }

    }

    #region class DebugPrdtl2Cell

    /// <summary>
    /// List row for one Prdtl2 record: labels bound to its properties plus one label filled in code
    /// from the transaction tables.
    /// </summary>
    public class DebugPrdtl2Cell : ViewCell
    {
        /// <summary>
        /// Registered under the name "CellItem" with a null default; OnBindingContextChanged sets
        /// it from the bound record.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create("CellItem", typeof(InventoryLib.Prdtl2), typeof(DebugPrdtl2Cell), null, Xamarin.Forms.BindingMode.OneWay);

        public InventoryLib.Prdtl2 CellItem
        {
            set { SetValue(ItemProperty, value); }
            get { return (InventoryLib.Prdtl2)GetValue(ItemProperty); }
        }

        /// <summary>
        /// Each cell instance creates its own labels; they are placed in the grid by the
        /// constructor.
        /// </summary>
        Label TrackidLabel = new Label();
        Label PltnoLabel = new Label();
        Label PltnmeLabel = new Label();
        Label SourceNameLabel = new Label();
        Label QtyLabel = new Label();
        Label SourceLabel = new Label();
        Label TypeLabel = new Label();
        Label IdLabel = new Label();
        Label SortLabel = new Label();
        Label ProductLabel = new Label();
        Label PrevQtyLabel = new Label();
        Label TransactionIdLabel = new Label();

        public DebugPrdtl2Cell()
        {
            TrackidLabel.SetBinding(Label.TextProperty, "TrackId");
            TrackidLabel.LineBreakMode = LineBreakMode.TailTruncation;
            TrackidLabel.VerticalTextAlignment = TextAlignment.Center;
            TrackidLabel.WidthRequest = 75;
            TrackidLabel.Style = (Style)Application.Current.Resources["TinyText"];

            IdLabel.SetBinding(Label.TextProperty, "Id");
            IdLabel.LineBreakMode = LineBreakMode.TailTruncation;
            IdLabel.HorizontalTextAlignment = TextAlignment.End;
            IdLabel.VerticalTextAlignment = TextAlignment.Center;
            IdLabel.WidthRequest = 75;
            IdLabel.Style = (Style)Application.Current.Resources["TinyText"];

            // Has no binding; OnBindingContextChanged sets its text after looking up transactions.
            TransactionIdLabel.LineBreakMode = LineBreakMode.TailTruncation;
            TransactionIdLabel.HorizontalTextAlignment = TextAlignment.End;
            TransactionIdLabel.VerticalTextAlignment = TextAlignment.Center;
            TransactionIdLabel.WidthRequest = 75;
            TransactionIdLabel.Style = (Style)Application.Current.Resources["TinyText"];

            PltnoLabel.SetBinding(Label.TextProperty, "Pltno");
            PltnoLabel.HorizontalTextAlignment = TextAlignment.Start;
            PltnoLabel.LineBreakMode = LineBreakMode.TailTruncation;
            PltnoLabel.VerticalTextAlignment = TextAlignment.Center;
            PltnoLabel.Style = (Style)Application.Current.Resources["TinyText"];

            ProductLabel.SetBinding(Label.TextProperty, "ProductStr");
            ProductLabel.HorizontalTextAlignment = TextAlignment.Start;
            ProductLabel.LineBreakMode = LineBreakMode.TailTruncation;
            ProductLabel.VerticalTextAlignment = TextAlignment.Center;
            ProductLabel.Style = (Style)Application.Current.Resources["TinyText"];

            PltnmeLabel.SetBinding(Label.TextProperty, "Pltnme");
            PltnmeLabel.HorizontalTextAlignment = TextAlignment.Start;
            PltnmeLabel.LineBreakMode = LineBreakMode.TailTruncation;
            PltnmeLabel.VerticalTextAlignment = TextAlignment.Center;
            PltnmeLabel.Style = (Style)Application.Current.Resources["SmallText"];

            SourceLabel.SetBinding(Label.TextProperty, "Source");
            SourceLabel.LineBreakMode = LineBreakMode.TailTruncation;
            SourceLabel.HorizontalTextAlignment = TextAlignment.Start;
            SourceLabel.VerticalTextAlignment = TextAlignment.Center;
            SourceLabel.Style = (Style)Application.Current.Resources["SmallText"];

            SourceNameLabel.SetBinding(Label.TextProperty, "SourceName");
            SourceNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            SourceNameLabel.HorizontalTextAlignment = TextAlignment.Start;
            SourceNameLabel.VerticalTextAlignment = TextAlignment.Center;
            SourceNameLabel.Style = (Style)Application.Current.Resources["SmallText"];

            TypeLabel.SetBinding(Label.TextProperty, "RecordType");
            TypeLabel.HorizontalTextAlignment = TextAlignment.Start;
            TypeLabel.VerticalTextAlignment = TextAlignment.Center;
            TypeLabel.Style = (Style)Application.Current.Resources["SmallText"];
            QtyLabel.SetBinding(Label.TextProperty, "Qty");
            QtyLabel.HorizontalTextAlignment = TextAlignment.End;
            QtyLabel.VerticalTextAlignment = TextAlignment.Center;
            QtyLabel.Style = (Style)Application.Current.Resources["SmallText"];

            // The converter turns the QtyChanged value into font attributes, so a changed quantity
            // is drawn differently from an unchanged one.
            QtyLabel.SetBinding(Label.FontAttributesProperty, new Binding("QtyChanged", BindingMode.Default, new ChangedToFontAttributesConverter()));

            PrevQtyLabel.SetBinding(Label.TextProperty, "PrevQtyStr");
            PrevQtyLabel.HorizontalTextAlignment = TextAlignment.End;
            PrevQtyLabel.VerticalTextAlignment = TextAlignment.Center;
            PrevQtyLabel.Style = (Style)Application.Current.Resources["SmallText"];
            // The previous quantity appears only while QtyChanged is true; otherwise its grid cell
            // in row 1 stays blank.
            PrevQtyLabel.SetBinding(Label.IsVisibleProperty, "QtyChanged");

            SortLabel.SetBinding(Label.TextProperty, "SortString");
            SortLabel.LineBreakMode = LineBreakMode.TailTruncation;
            SortLabel.VerticalTextAlignment = TextAlignment.Center;
            SortLabel.WidthRequest = 75;
            SortLabel.Style = (Style)Application.Current.Resources["TinyText"];

            // Three equal rows and six star columns weighted 1.6, 1.0, 0.8, 1.0, 0.8, 1.4, which
            // total 6.6. With 330 units of free width, one unit is 50, so column 0 gets 80 and
            // column 5 gets 70.
            var gridlayout = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height= new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height= new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height= new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width= new GridLength(1.6, GridUnitType.Star)},
                    new ColumnDefinition { Width= new GridLength(1.0, GridUnitType.Star)},
                    new ColumnDefinition { Width= new GridLength(0.8, GridUnitType.Star)},
                    new ColumnDefinition { Width= new GridLength(1.0, GridUnitType.Star)},
                    new ColumnDefinition { Width= new GridLength(0.8, GridUnitType.Star)},
                    new ColumnDefinition { Width= new GridLength(1.4, GridUnitType.Star)}
                }

            };
            // Row 0 holds the tracking id, then the plant name across columns 1 to 4, and the
            // quantity in the last column.
            gridlayout.Children.Add(TrackidLabel, 0, 0);
            gridlayout.Children.Add(PltnmeLabel, 1, 0); Grid.SetColumnSpan(PltnmeLabel, 4);
            gridlayout.Children.Add(QtyLabel, 5, 0);

            // Row 1 holds the product, the source, the source name across columns 2 to 4, and the
            // previous quantity under the current one.
            gridlayout.Children.Add(ProductLabel, 0, 1);
            gridlayout.Children.Add(SourceLabel, 1, 1);
            gridlayout.Children.Add(SourceNameLabel, 2, 1); Grid.SetColumnSpan(SourceNameLabel, 3);
            gridlayout.Children.Add(PrevQtyLabel, 5, 1);

            // Row 2 holds the record id and the transaction id in the first two columns and the
            // record type across columns 4 and 5, leaving columns 2 and 3 empty.
            gridlayout.Children.Add(IdLabel, 0, 2);
            gridlayout.Children.Add(TransactionIdLabel, 1, 2);
            Grid.SetColumnSpan(TypeLabel, 2);
            gridlayout.Children.Add(TypeLabel, 4, 2); Grid.SetColumnSpan(TypeLabel, 2);

            // Vertical padding of 7 on each side gives the three text rows room within the row
            // height.
            gridlayout.Padding = new Thickness(2, 7, 2, 7);
            View = gridlayout;
        }

        /// <summary>
        /// Runs each time a record is bound, so every visible row makes its own database queries.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The binding context can be null, for example when the cell is detached; nothing is
            // looked up then.
            if (BindingContext != null)
            {
                CellItem = (InventoryLib.Prdtl2)this.BindingContext;
                // Clears any text set for an earlier binding context, so a lookup that finds
                // nothing leaves the label blank rather than stale.
                TransactionIdLabel.Text = "";
                var transactions = GalleDor.InventoryLib.Repository.TransactionDB.GetTransactionsForPrdtl2(CellItem.TrackId, null);
                // "none" is shown only when the record has no transactions at all; the method
                // stops here and skips the type-specific lookups.
                if (transactions.Count <= 0)
                {
                    TransactionIdLabel.Text = "none";
                    return;
                }
                // From and To records are paired: a From record with TrackId X shows the id of the
                // To transaction found for X, and a To record shows the matching From.
                if (CellItem.RecordType == "From")
                {
                    var trans = GalleDor.InventoryLib.Repository.TransactionDB.FindMatchingTransaction("To", CellItem.TrackId);
                    if (trans != null)
                    {
                        TransactionIdLabel.Text = trans.Id.ToString();
                    }
                }
                else if (CellItem.RecordType == "To")
                {
                    var trans = GalleDor.InventoryLib.Repository.TransactionDB.FindMatchingTransaction("From", CellItem.TrackId);
                    if (trans != null)
                    {
                        TransactionIdLabel.Text = trans.Id.ToString();
                    }

                }
                // New and Download records look up a transaction of their own type. Any other
                // record type, or a lookup that returns null, leaves the label blank even though
                // the record has transactions.
                if (CellItem.RecordType == "New")
                {
                    var trans = GalleDor.InventoryLib.Repository.TransactionDB.FindMatchingTransaction("New", CellItem.TrackId);
                    if (trans != null)
                    {
                        TransactionIdLabel.Text = trans.Id.ToString();
                    }

                }
                else if (CellItem.RecordType == "Download")
                {
                    var trans = GalleDor.InventoryLib.Repository.TransactionDB.FindMatchingTransaction("Download", CellItem.TrackId);
                    if (trans != null)
                    {
                        TransactionIdLabel.Text = trans.Id.ToString();
                    }
                }
            }
        }

    }


    #endregion

}
