/*
 * Builds a list cell that shows one TransactionFromServer as a grid of small-text labels, rebuilt
 * from scratch whenever a non-null item arrives as the binding context. OnBindingContextChanged
 * copies the context into the CellItem bindable property and creates a new grid with five rows and
 * five columns. It fills rows 0 to 3 with the tracking id, product, dates, description and source
 * name, then fills row 4 and beyond according to the transaction type string. MakeALabel supplies
 * every label with the shared SmallText style, and each branch then sets bold and alignment. For
 * adjustments the grid gains one row for each field whose before and after values differ.
 */
using System;
using Xamarin.Forms;
using System.ComponentModel;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// The constructor builds no layout, so View stays unset until OnBindingContextChanged runs
    /// with a non-null item.
    /// </summary>
    public class B5_TransactionCell : ViewCell
    {
        /// <summary>
        /// Registers CellItem as a bindable property with a null default and one-way binding. The
        /// name passed is nameof(CellItem), so bindings address it as CellItem even though the
        /// static field is ItemProperty.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(nameof(CellItem), typeof(TransactionFromServer), typeof(B5_TransactionCell), null, BindingMode.OneWay);
        /// <summary>
        /// Typed wrapper over ItemProperty. OnBindingContextChanged writes it from the binding
        /// context, so it mirrors BindingContext. The getter's cast yields null while nothing has
        /// been stored.
        /// </summary>
        public TransactionFromServer CellItem
        {
            get { return (TransactionFromServer)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// These fields hold the labels built for the current item, and each non-null binding
        /// change replaces them with new instances. Label2a, Label3a and Label4a carry different
        /// content depending on the transaction type. For example, Label2a is the Loss quantity,
        /// the Move caption or the Adj "From:" caption.
        /// </summary>
        Label Label1;
        Label Label2;
        Label Label3;
        Label Label4;
        Label Label5;
        Label Label6;
        Label Label7;
        Label Label8;
        Label Label9;
        Label Label10;
        Label Label11;
        Label Label1a;
        Label Label2a;
        Label Label3a;
        Label Label4a;
        public B5_TransactionCell() {
        }
        /// <summary>
        /// Creates one unwrapped, vertically centred, start-aligned label. The style lookup runs on
        /// every call, so Application.Current must exist and its resources must hold a Style under
        /// the key SmallText. Callers override alignment or bold afterwards.
        /// </summary>
        Label MakeALabel() {
            Xamarin.Forms.Label label = new Xamarin.Forms.Label()
            {
                LineBreakMode = Xamarin.Forms.LineBreakMode.NoWrap,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["SmallText"],

            };
            return label;
        }
        /// <summary>
        /// Rebuilds the whole view each time the cell gets a new binding context, so a cell given
        /// another item gets a layout that matches that item. The base call runs first so ViewCell
        /// handles the context change before this code reads it.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This is a direct cast, so a binding context of any other type throws
            // InvalidCastException. Null passes through as null and is caught by the check below.
            this.CellItem = (TransactionFromServer)this.BindingContext;

            // With no item the method returns before touching View, so whatever grid an earlier
            // item produced stays in place.
            if (CellItem == null)
                return;

            // A new grid is built instead of editing the old one, because which labels exist and
            // how many rows there are depend on the item's type and, for adjustments, on how many
            // fields changed.
            Xamarin.Forms.Grid grid = new Grid();
            // Padding is 2 on the left and right and 7 on the top and bottom. RowSpacing of 2
            // keeps the text lines close together.
            grid.Padding = new Thickness(2, 7, 2, 7);
            grid.RowSpacing = 2;
            // Five equal star rows: rows 0 to 3 carry the common header and row 4 the
            // type-specific line. Star rows share whatever height the grid receives equally, and
            // that includes rows added later for adjustments.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The column weights are 3, 3, 0.5, 3 and 1, for 10.5 in total. With 210 units of
            // width left after padding and spacing, the columns get 60, 60, 10, 60 and 20. The
            // narrow column 2 is mostly used as part of spans that start at column 1, and column 4
            // holds right-aligned quantities.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            if (CellItem != null)
            {
                // Row 0 holds the tracking id in column 0 and the product name across columns 1 to
                // 3. New replaces the id with the word New, and only the New and Adj branches put
                // a quantity in column 4.
                Label1 = MakeALabel();
                Label1.Text = CellItem.Trackid;
                grid.Children.Add(Label1, 0, 0);

                Label2 = MakeALabel();
                // FromProduct must be non-null, or reading Pltnme throws NullReferenceException
                // and no view is set for this item.
                Label2.Text = CellItem.FromProduct.Pltnme;
                grid.Children.Add(Label2, 1, 0);
                // The span is an attached property on the label, so setting it after Add still
                // widens the label over columns 1, 2 and 3.
                Grid.SetColumnSpan(Label2, 3);

                Label4 = MakeALabel();
                // The custom format MM/dd/yy gives a two-digit month, day and year. The slash is
                // replaced by the current culture's date separator, so the text can differ between
                // devices.
                Label4.Text = CellItem.TxDate.ToString("MM/dd/yy");
                grid.Children.Add(Label4, 0, 1);

                // Row 1 holds the transaction date under the id and the description across columns
                // 1 to 3.
                Label5 = MakeALabel();
                Label5.Text = CellItem.FromDescription;
                grid.Children.Add(Label5, 1, 1);
                Grid.SetColumnSpan(Label5, 3);

                // Row 2 puts the source name across columns 1 to 3 and leaves column 0 empty.
                Label6 = MakeALabel();
                Label6.Text = CellItem.FromSourceName;
                grid.Children.Add(Label6, 1, 2);
                Grid.SetColumnSpan(Label6, 3);

                // Row 3 holds the plant date in column 1 and the sell date in column 3, formatted
                // like the transaction date. Column 2 stays empty between them.
                Label8 = MakeALabel();
                Label8.Text = CellItem.FromPlantDate.ToString("MM/dd/yy");
                grid.Children.Add(Label8, 1, 3);

                Label10 = MakeALabel();
                Label10.Text = CellItem.FromSellDate.ToString("MM/dd/yy");
                grid.Children.Add(Label10, 3, 3);

                // The type string is matched exactly and case-sensitively. Any other value,
                // including null, matches no case, so row 4 stays empty and only the header rows
                // show.
                switch (CellItem.TransType)
                {
                    // New shows the word New in place of the tracking id. The quantity goes
                    // right-aligned and bold at the end of row 0, text from Qty.ToString().
                    case "New":
                        Label1.Text = "New";
                        Label3 = MakeALabel();
                        Label3.Text = CellItem.Qty.ToString();
                        Label3.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                        Label3.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        grid.Children.Add(Label3, 4, 0);
                        break;
                    // Loss uses row 4: the caption in column 0, the reason across columns 1 to 3,
                    // and the quantity right-aligned in column 4.
                    case "Loss":
                        Label11 = MakeALabel();
                        Label11.Text = "Loss:";
                        Label11.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        grid.Children.Add(Label11, 0, 4);

                        Label1a = MakeALabel();
                        // A null or an empty reason both fall back to the placeholder, so the
                        // reason span never shows blank.
                        if (string.IsNullOrEmpty(CellItem.ReasonStr))
                            Label1a.Text = "No reason...";
                        else
                            Label1a.Text = CellItem.ReasonStr;
                        Label1a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        grid.Children.Add(Label1a, 1, 4);
                        Grid.SetColumnSpan(Label1a, 3);

                        Label2a = MakeALabel();
                        Label2a.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                        Label2a.Text = CellItem.Qty.ToString();
                        Label2a.FontAttributes = Xamarin.Forms.FontAttributes.Bold; ;
                        grid.Children.Add(Label2a, 4, 4);
                        break;
                    // Move uses row 4 to show the destination source name. That label spans only
                    // columns 1 and 2, so column 3 stays empty and the quantity sits in column 4.
                    case "Move":
                        Label2a = MakeALabel();
                        Label2a.Text = "Move To:";
                        Label2a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        grid.Children.Add(Label2a, 0, 4);

                        Label3a = MakeALabel();
                        Label3a.Text = CellItem.ToSourceName;
                        Label3a.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;
                        Label3a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        grid.Children.Add(Label3a, 1, 4);
                        Grid.SetColumnSpan(Label3a, 2);

                        Label4a = MakeALabel();
                        Label4a.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                        Label4a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        Label4a.Text = CellItem.Qty.ToString();
                        grid.Children.Add(Label4a, 4, 4);
                        break;
                    // Adj puts the quantity at the end of row 0 like New but keeps the tracking
                    // id. It then places captions on row 4 and adds one row per changed field
                    // beneath them.
                    case "Adj":
                        Label3 = MakeALabel();
                        Label3.Text = CellItem.Qty.ToString();
                        Label3.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        Label3.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                        grid.Children.Add(Label3, 4, 0);
                        // row is the next free grid row for the adjustment detail list; rows 0 to
                        // 3 hold the common header and row 4 holds the column captions, so the
                        // first changed detail lands on row 5.
                        int row = 4;

                        // Adjust: goes in column 0, From: in column 1 and To: in column 3. The old
                        // and new values below use the same columns, so they line up under these
                        // captions.
                        Label1a = MakeALabel();
                        Label1a.Text = "Adjust:";
                        Label1a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        grid.Children.Add(Label1a, 0, row);

                        Label2a = MakeALabel();
                        Label2a.Text = "From:";
                        Label2a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        grid.Children.Add(Label2a, 1, row);

                        Label3a = MakeALabel();
                        Label3a.Text = "To:";
                        Label3a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                        grid.Children.Add(Label3a, 3, row);
                        // Moving past the caption row before any detail block keeps row equal to
                        // the index of the next row definition to be added, which is 5.
                        row++;

                        // Each detail block below adds one star-height row before placing labels
                        // on it, so the number of row definitions keeps pace with row. Example: a
                        // quantity change plus a plant change gives rows 5 and 6 and seven rows in
                        // all.
                        if (CellItem.Qty > 0)
                        {
                            // The test is on Qty alone, not on whether FromQty and EndingQty
                            // differ, so a zero or negative Qty hides this row. Example: Qty 5
                            // with FromQty 20 and EndingQty 25 shows "Qty: 20 25" on row 5. Qty 0
                            // adds no quantity row at all.
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Qty: ";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            // Each detail caption is right-aligned in column 0 so it sits next to
                            // the old value in column 1.
                            grid.Children.Add(label, 0, row);

                            Label3a = MakeALabel();
                            Label3a.Text = CellItem.FromQty.ToString();
                            Label3a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(Label3a, 1, row);

                            Label4a = MakeALabel();
                            Label4a.Text = CellItem.EndingQty.ToString();
                            Label4a.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(Label4a, 3, row);
                            row++;
                        }

                        // This block and each one after it compare a from value with its to value
                        // and add a row only when they differ. Each puts its caption in column 0,
                        // the old value in column 1 and the new value in column 3. The blocks run
                        // in a fixed order and each advances row by one, so the detail rows follow
                        // this order with no gaps.
                        if (CellItem.FromPlantName != CellItem.ToPltnme)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Plant :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromPlantName;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToPltnme;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // Example: if only the plant and the production type differ, the plant
                        // lands on row 5 and the production type on row 6, giving seven row
                        // definitions in all.
                        if (CellItem.FromProductionTypeName != CellItem.ToProductionTypeName)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "P. Type :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromProductionTypeName;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToProductionTypeName;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // The old source name here is the same value shown across row 2 of the
                        // header, so a location change shows it twice.
                        if (CellItem.FromSourceName != CellItem.ToSourceName)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Location :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromSourceName;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToSourceName;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // The caption is the global setting Iseg01Label followed by " :", so its
                        // wording depends on configuration. A null setting leaves just " :",
                        // because string concatenation treats null as empty.
                        if (CellItem.FromLocsegName != CellItem.ToLocsegName)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = CPGlobals.Settings.Iseg01Label + " :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromLocsegName;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToLocsegName;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        if (CellItem.FromCategoryDesc != CellItem.ToCategoryDescr)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Category:";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromCategoryDesc;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToCategoryDescr;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // The test compares the date values, but the labels show the separate
                        // string properties. What appears therefore depends on how those string
                        // forms are built.
                        if (CellItem.FromPlantDate != CellItem.ToPlantDate)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Plant Dte :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromPlantDateStr;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToPlantDateStr;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // Sell dates follow the same pattern as plant dates: the raw dates are
                        // compared and the string forms are displayed.
                        if (CellItem.FromSellDate != CellItem.ToSellDate)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Sell Dte :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromSellDateStr;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToSellDateStr;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // Row sequence, and pick order below, are compared on their string forms,
                        // so the tested values are exactly the ones displayed.
                        if (CellItem.FromRowSeqStr != CellItem.ToRowSeqStr)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Row :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromRowSeqStr;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            toLabel.Text = CellItem.ToRowSeqStr;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        if (CellItem.FromPickOrderStr != CellItem.ToPickOrderStr)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Pick Order :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromPickOrderStr;
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            toLabel.Text = CellItem.ToPickOrderStr;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // Reserved compares the raw values but shows the old side through ToString
                        // and the new side through ToReservedStr. The two columns may therefore
                        // use different text forms.
                        if (CellItem.FromReserved != CellItem.ToReserved)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Reserved :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromReserved.ToString();
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToReservedStr;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // Unsaleable works like Reserved: the raw values are compared, and the old
                        // value is shown with ToString while the new one uses ToUnsaleableStr.
                        if (CellItem.FromUnsaleable != CellItem.ToUnsaleable)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Unsalable :";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label fromLabel = MakeALabel();
                            fromLabel.Text = CellItem.FromUnsaleable.ToString();
                            fromLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(fromLabel, 1, row);

                            Xamarin.Forms.Label toLabel = MakeALabel();
                            toLabel.Text = CellItem.ToUnsaleableStr;
                            toLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(toLabel, 3, row);
                            row++;
                        }

                        // Unlike Loss, which shows a placeholder, an adjustment shows a reason row
                        // only when a non-empty reason exists. The reason text spans columns 1 to
                        // 3.
                        if (!string.IsNullOrEmpty(CellItem.ReasonStr))
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            Xamarin.Forms.Label label = MakeALabel();
                            label.Text = "Reason: ";
                            label.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            label.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                            grid.Children.Add(label, 0, row);

                            Xamarin.Forms.Label reasonLabel = MakeALabel();
                            reasonLabel.Text = CellItem.ReasonStr;
                            reasonLabel.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                            grid.Children.Add(reasonLabel, 1, row);
                            Grid.SetColumnSpan(reasonLabel, 3);
                            row++;
                        }
                        break;
                }
            }

            // Assigned for every non-null item, including types that matched no case. This
            // replaces the grid an earlier item produced.
            this.View = grid;
        }
    }
}
