/*
 * Renders one inventory Transaction as a list cell made of label rows in a five-column grid, and
 * lets the user delete that transaction. Each time the cell gets a new binding context,
 * OnBindingContextChanged clears the grid. It then reads the source and destination records and a
 * repository quantity of other changes, and builds display strings for the transaction type. Rows
 * are laid out top to bottom with a running row counter, and any row whose strings are empty is
 * skipped. Notes-only transactions stop after the identity rows and show their note fields through
 * AddNotes. Deletion, by context menu or double tap, asks for confirmation, deletes notes and
 * transaction, then sends "Repaint" through MessagingCenter.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Forms;

using GalleDor.InventoryLib;
using InventoryLib = GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// The grid is rebuilt from nothing on every rebinding, so the label fields below only refer to
    /// the labels created in the latest pass; several of them are reassigned more than once in one
    /// pass, and the grid keeps the earlier instances.
    /// </summary>
    public class B2_TransactionCell : ViewCell
    {
        Label TxTypeLabel;
        /// <summary>
        /// Registered under the name "CellItem" with a two-way default and a null default value;
        /// the CellItem property reads and writes through it, and OnBindingContextChanged copies
        /// the BindingContext into it.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create("CellItem", typeof(Transaction), typeof(B2_TransactionCell), null, BindingMode.TwoWay, null, null, null, null);
        /// <summary>
        /// Each field is given a fresh Label from MakeALabel whenever it is used, so reassigning
        /// one, as with Label8 or Label13, never removes the label already placed in the grid.
        /// </summary>
        Label Prdtl2IdLabel, PltnmeLabel, Label1, Label2, Label3, Label4, Label5, Label6, Label7, Label8, Label9, Label10, Label11, Label12, Label13, Label14, Label15, Label16, Label17, Label18, Label19, Label20;
        /// <summary>
        /// Columns are star-sized 1.5 : 1 : 1 : 0.5 : 0.5, a total of 4.5 stars, so column 0 takes
        /// one third of the width and columns 3 and 4 take one ninth each.
        /// </summary>
        Grid _mygrid;
        /// <summary>
        /// Kept as a field so the same recognizer stays attached to the grid for the life of the
        /// cell.
        /// </summary>
        TapGestureRecognizer _doubleTapped;
        const int transtypeidx = 0;
        /// <summary>
        /// Column 0 holds row captions; names start at column 1 and span four columns, which
        /// reaches the last column, 4.
        /// </summary>
        const int rowtypeidx = 0, rowtypecolspan = 1;
        const int nameidx = 1, namecolumnspan = 4;
        /// <summary>
        /// Quantity rows put the earlier value, drawn grey, in column 1 and this transaction's
        /// value in column 2.
        /// </summary>
        const int prevvaluecolumnidx = 1, prevvaluecolspan = 1, currentvaluecolumnidx = 2, currentvaluecolspan = 1;
        /// <summary>
        /// The bold available figure starts at column 3 and spans two columns, filling columns 3
        /// and 4.
        /// </summary>
        const int qtyidx = 3, qtycolspan = 2;

        public Transaction CellItem
        {
            get => (Transaction)GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        /// <summary>
        /// Builds the grid and both delete triggers once; the rows themselves are added later, in
        /// OnBindingContextChanged, on every rebinding.
        /// </summary>
        public B2_TransactionCell()
        {
            _mygrid = new Grid { Padding = new Thickness(2, 2, 2, 2), Margin = new Thickness(4, 0, 4, 0)};
            _mygrid.RowSpacing = 2;
            _mygrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // These five definitions must stay in step with the column constants above, because
            // spans such as nameidx 1 plus namecolumnspan 4 assume exactly five columns.
            _mygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            _mygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _mygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _mygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            _mygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            View = _mygrid;
            MenuItem deleteItem = new MenuItem() { Text = "Delete", IsDestructive = true };
            // Binding to "." makes the command parameter the whole binding context, the
            // Transaction, which the Clicked handler casts back.
            deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            // OnDelete is async void, so this handler returns at once while the confirmation
            // dialog is still open.
            deleteItem.Clicked += async (sender, e) =>
            {
                Transaction victim = (Transaction)((MenuItem)sender).CommandParameter;
                OnDelete(victim);
            };
            ContextActions.Add(deleteItem);

            // Double tapping uses the same delete path as the menu item, but passes CellItem
            // instead of a command parameter.
            _doubleTapped = new TapGestureRecognizer();
            _doubleTapped.NumberOfTapsRequired = 2;
            _doubleTapped.Tapped += async (sender, e) =>
            {
                OnDelete(CellItem);
            };
            View.GestureRecognizers.Add(_doubleTapped);
        }

        /// <summary>
        /// Asks a Yes/No question and only deletes when the user answers Yes. Notes are looked up
        /// from CellItem while the transaction removed is victim; both callers in this class pass
        /// the cell's own transaction. After the deletes, "Repaint" is sent with this cell as the
        /// sender, so a subscriber to that message can rebuild the list.
        /// </summary>
        public async void OnDelete(Transaction victim)
        {
            string msg = "Do you want to completely remove this transaction? It cannot be undone.";
            ConfirmConfig config = new ConfirmConfig();
            config.SetTitle("Just Checking");
            config.SetMessage(msg);
            config.UseYesNo();
            // ConfirmAsync resolves to true for Yes and false for No, and nothing is changed on
            // No.
            if (await UserDialogs.Instance.ConfirmAsync(config))
            {
                var notes = InventoryLib.Repository.NotesDB.FindNotes(CellItem);
                // When no notes are found for the transaction, only the transaction itself is
                // deleted.
                if (notes != null)
                {
                    InventoryLib.Repository.NotesDB.DeleteChanges(notes);
                }
                InventoryLib.Repository.TransactionDB.DeleteTransaction(victim);
                // Sent after both deletes, so a listener that reloads data sees the transaction
                // already gone.
                MessagingCenter.Send<B2_TransactionCell>(this, "Repaint");
            }
        }

        /// <summary>
        /// Makes a single-line label centred vertically, with the given horizontal alignment. The
        /// "SmallText" style is read from the application resources by key, so that key must exist
        /// there.
        /// </summary>
        private Label MakeALabel(TextAlignment alignment)
        {
            Label myLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = alignment,
            };
            myLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["SmallText"];
            return myLabel;
        }

        /// <summary>
        /// Runs whenever the list gives this cell an item, including when a cell is reused for
        /// another row; every label is rebuilt from the new Transaction.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A reused cell starts from an empty grid.
            _mygrid.Children.Clear();

            CellItem = (Transaction)BindingContext;
            // A null item shows a single message across columns 1 to 3 and adds no other rows.
            if (CellItem == null)
            {
                Prdtl2IdLabel = MakeALabel(TextAlignment.Center);
                Prdtl2IdLabel.Text = "Received a null CellItem!";
                _mygrid.Children.Add(Prdtl2IdLabel, 1, 0);
                Grid.SetColumnSpan(Prdtl2IdLabel, 3);
                return;
            }

            var reasonStr = CellItem.ReasonStr;
            var beforestr = "Before:";
            var before = CellItem.FromPrdtl2.QtyStr;
            var beforechanges = "";
            var before_un = CellItem.FromPrdtl2.UnsaleableStr;
            var before_res = CellItem.FromPrdtl2.ReservedStr;
            var current = "";
            // A quantity from the repository for this transaction; it is added to the source
            // record's Qty to give the starting quantity shown here.
            var otherchanges = InventoryLib.Repository.TransactionDB.GetOtherChanges(CellItem);
            var start = "";
            var change = "";
            var unsaleable = "";
            var reserved = "";
            double available = 0;
            var availableStr = "";
            double startQty = 0;
            // Source quantity after other changes, less unsaleable and reserved. Example: Qty 100,
            // otherchanges -20, Unsaleable 5, Reserved 0 gives 75, which differs from 100, so
            // current becomes "75". With all three at 0 the result equals Qty and current stays
            // empty.
            var ctuserloc = (CellItem.FromPrdtl2.Qty + otherchanges - CellItem.FromPrdtl2.Unsaleable - CellItem.FromPrdtl2.Reserved);
            // Because the test compares totals, other changes that exactly cancel the unsaleable
            // and reserved amounts also leave current empty.
            if (ctuserloc != CellItem.FromPrdtl2.Qty)  // there were earlier tx!
                current = string.Format("{0:#,0}", Convert.ToInt32(ctuserloc));

            // A zero delta leaves change empty; the Loss case sets it again below.
            if (CellItem.DeltaQty != 0)
                change = string.Format("{0:#,0}", Convert.ToInt32(CellItem.DeltaQty));

            if (CellItem.Unsaleable > 0)
                unsaleable = string.Format("{0:#,0}", Convert.ToInt32(CellItem.Unsaleable));

            if (CellItem.Reserved > 0)
                reserved = string.Format("{0:#,0}", Convert.ToInt32(CellItem.Reserved));

            // When nothing earlier altered the source and it has no unsaleable or reserved text,
            // only the start quantity is shown: before is cleared, so the "Before:" header row and
            // the grey column are skipped.
            if (CellItem.FromPrdtl2.Qty == ctuserloc && string.IsNullOrEmpty(before_un) && string.IsNullOrEmpty(before_res))
            {
                start = before;
                beforestr = "";
                before = "";
            }
            else
            {
                // Otherwise the grey column shows the other changes and start shows the quantity
                // after them. Example: Qty 100 and otherchanges -20 give beforechanges "-20" and
                // start "80", while before keeps "100".
                beforechanges = string.Format("{0:#,0}", Convert.ToInt32(otherchanges));
                startQty = CellItem.FromPrdtl2.Qty + otherchanges;
                start = string.Format("{0:#,0}", Convert.ToInt32(startQty));
            }

            var fromProductLine = "";
            var fromPlantName = "";
            var toProductLine = "";
            var toPlantName = "";
            var fromTrackid = "";
            var fromSourceName = "";
            var productionTypeStr = "";
            var toTrackid = "";
            var toSourceName = "";
            var strSLocsegDescr = "";
            var strSCatDescr = "";
            var strDRowSeqStr = "";
            var strPickOrder = "";
            var strDPlant = "";
            var strDSell = "";

            // TransType is matched exactly and is case-sensitive; any other value leaves every
            // identity and detail string empty, so only the quantity rows with a blank available
            // value appear.
            switch (CellItem.TransType)
            {
                case "Loss":
                    fromProductLine = CellItem.FromPrdtl2.ProductStr;
                    fromPlantName = CellItem.FromPrdtl2.Pltnme;
                    fromTrackid = CellItem.FromTrackid;
                    fromSourceName = CellItem.FromPrdtl2.SourceName;
                    // Loss shows the delta negated, so a DeltaQty of 10 appears as "-10", and even
                    // a zero delta shows "0". Available is Qty + otherchanges - DeltaQty -
                    // Unsaleable - Reserved: 100 + 0 - 10 - 2 - 3 gives 85.
                    change = string.Format("{0:#,0}", Convert.ToInt32(-CellItem.DeltaQty));
                    available = CellItem.FromPrdtl2.Qty + otherchanges - CellItem.DeltaQty - CellItem.Unsaleable - CellItem.Reserved;
                    availableStr = string.Format("{0:#,0}", Convert.ToInt32(available));
                    break;

                // Move shows both ends, with trackids marked "Fr: " and "To: ". Available uses
                // only this transaction's figures: a DeltaQty of 40 less Unsaleable 5 and Reserved
                // 0 gives 35.
                case "Move":
                    fromProductLine = CellItem.FromPrdtl2.ProductStr;
                    fromPlantName = CellItem.FromPrdtl2.Pltnme;
                    fromTrackid = "Fr: " + CellItem.FromTrackid;
                    fromSourceName = CellItem.FromPrdtl2.SourceName;
                    toTrackid = "To: " + CellItem.ToTrackid;
                    toSourceName = CellItem.ToPrdtl2.SourceName;
                    available = CellItem.DeltaQty - CellItem.Unsaleable - CellItem.Reserved;
                    availableStr = string.Format("{0:#,0}", Convert.ToInt32(available));
                    strSLocsegDescr = CellItem.ToPrdtl2.LocsegDescr;
                    strDRowSeqStr = CellItem.ToPrdtl2.RowSeqStr;
                    strDSell = CellItem.ToPrdtl2.SellDateStr;
                    // The grey column is captioned "From Loc:" here. The source's unsaleable and
                    // reserved are formatted again only when they are above zero; otherwise the
                    // strings read earlier stay.
                    beforestr = "From Loc:";
                    if (CellItem.FromPrdtl2.Unsaleable > 0)
                    {
                        before_un = string.Format("{0:#,0}", Convert.ToInt32(CellItem.FromPrdtl2.Unsaleable));
                    }
                    if (CellItem.FromPrdtl2.Reserved > 0)
                        before_res = string.Format("{0:#,0}", Convert.ToInt32(CellItem.FromPrdtl2.Reserved));
                    break;

                case "Adj":
                    fromProductLine = CellItem.FromPrdtl2.ProductStr;
                    fromPlantName = CellItem.FromPrdtl2.Pltnme;
                    fromTrackid = CellItem.FromTrackid;
                    fromSourceName = CellItem.FromPrdtl2.SourceName;
                    // The destination row is added only when the two records have different Source
                    // values; otherwise the adjustment is shown against the source trackid alone.
                    if (CellItem.ToPrdtl2.Source != CellItem.FromPrdtl2.Source)
                    {
                        fromTrackid = "Fr: " + fromTrackid;
                        toTrackid = "To: " + CellItem.ToTrackid;
                        toSourceName = CellItem.ToPrdtl2.SourceName;
                    }
                    // Adj adds the delta: Qty 100, otherchanges -20, DeltaQty 5, Unsaleable 2 and
                    // Reserved 0 give 83.
                    available = CellItem.FromPrdtl2.Qty + otherchanges + CellItem.DeltaQty - CellItem.Unsaleable - CellItem.Reserved;
                    availableStr = string.Format("{0:#,0}", Convert.ToInt32(available));
                    strSLocsegDescr = CellItem.ToPrdtl2.LocsegDescr;
                    strSCatDescr = CellItem.ToPrdtl2.CategoryDescr;
                    strDRowSeqStr = CellItem.ToPrdtl2.RowSeqStr;
                    strPickOrder = CellItem.ToPrdtl2.PickOrderStr;
                    strDPlant = CellItem.ToPrdtl2.PlantDateStr;
                    strDSell = CellItem.ToPrdtl2.SellDateStr;
                    break;

                // New fills only destination fields, so the first row shows just the type and the
                // next row holds the destination product. Available is DeltaQty - Unsaleable -
                // Reserved, and production type is set only in this case.
                case "New":
                    toProductLine = CellItem.ToPrdtl2.ProductStr;
                    toPlantName = CellItem.ToPrdtl2.Pltnme;
                    toTrackid = CellItem.ToTrackid;
                    toSourceName = CellItem.ToPrdtl2.SourceName;
                    available = CellItem.DeltaQty - CellItem.Unsaleable - CellItem.Reserved;
                    availableStr = string.Format("{0:#,0}", Convert.ToInt32(available));
                    productionTypeStr = CellItem.ToPrdtl2.ProductionTypeStr;
                    strSLocsegDescr = CellItem.ToPrdtl2.LocsegDescr;
                    strSCatDescr = CellItem.ToPrdtl2.CategoryDescr;
                    strDRowSeqStr = CellItem.ToPrdtl2.RowSeqStr;
                    strPickOrder = CellItem.ToPrdtl2.PickOrderStr;
                    strDPlant = CellItem.ToPrdtl2.PlantDateStr;
                    strDSell = CellItem.ToPrdtl2.SellDateStr;
                    break;

                // Notes fills only identity fields; the quantity strings worked out above stay as
                // they are but are drawn only when IsNotesOnly is false.
                case "Notes":
                    fromProductLine = CellItem.FromPrdtl2.ProductStr;
                    fromPlantName = CellItem.FromPrdtl2.Pltnme;
                    fromTrackid = CellItem.FromTrackid;
                    fromSourceName = CellItem.FromPrdtl2.SourceName;
                    break;

                default:
                    break;
            } // end of switch statement

            // Every block that places a row increments rownum, so rows stay packed together
            // whichever blocks are skipped.
            int rownum = 0;

            TxTypeLabel = MakeALabel(TextAlignment.Start);
            TxTypeLabel.FontAttributes = FontAttributes.Bold;
            // IsNotesOnly decides the caption whatever TransType holds.
            if (CellItem.IsNotesOnly)
            {
                TxTypeLabel.Text = "Notes";
            }
            else
            {
                TxTypeLabel.Text = CellItem.TransType;
            }
            _mygrid.Children.Add(TxTypeLabel, transtypeidx, rownum);
            Grid.SetColumnSpan(TxTypeLabel, 1);
            // Row 0 holds the type in column 0, the product in column 1 and the plant name across
            // columns 2 to 4 (namecolumnspan - 1 is 3).
            if (!(String.IsNullOrEmpty(fromProductLine)))
            {
                Label1 = MakeALabel(TextAlignment.Center);
                Label1.FontAttributes = FontAttributes.Bold;
                Label1.Text = fromProductLine;
                _mygrid.Children.Add(Label1, 1, rownum);
                Grid.SetColumnSpan(Label1, 1);

                Label2 = MakeALabel(TextAlignment.Start);
                Label2.FontAttributes = FontAttributes.Bold;
                Label2.Text = fromPlantName;
                _mygrid.Children.Add(Label2, 2, rownum);
                Grid.SetColumnSpan(Label2, namecolumnspan - 1);
            }
            // Incremented even when no product was shown, because row 0 is still taken by the type
            // label.
            rownum++;

            // In the switch above only New sets toProductLine, so this destination row appears
            // only for New.
            if (!(String.IsNullOrEmpty(toProductLine)))
            {
                Label3 = MakeALabel(TextAlignment.Center);
                Label3.Text = toProductLine;
                _mygrid.Children.Add(Label3, 0, rownum);
                Grid.SetColumnSpan(Label3, 1);

                Label4 = MakeALabel(TextAlignment.Start);
                Label4.Text = toPlantName;
                _mygrid.Children.Add(Label4, nameidx, rownum);
                Grid.SetColumnSpan(Label4, namecolumnspan);
                rownum++;
            }

            if (!(String.IsNullOrEmpty(fromTrackid)))
            {
                Label7 = MakeALabel(TextAlignment.Center);
                Label7.Text = fromTrackid;
                _mygrid.Children.Add(Label7, 0, rownum);
                Grid.SetColumnSpan(Label7, 1);

                Label8 = MakeALabel(TextAlignment.Start);
                Label8.Text = fromSourceName;
                _mygrid.Children.Add(Label8, nameidx, rownum);
                Grid.SetColumnSpan(Label8, namecolumnspan);
                rownum++;
            }

            // Notes-only transactions end here, after the identity rows, so no quantity rows are
            // drawn for them.
            if (CellItem.IsNotesOnly)
            {
                AddNotes(rownum);
                return;
            }

            if (!(String.IsNullOrEmpty(toTrackid)))
            {
                Label11 = MakeALabel(TextAlignment.Center);
                Label11.Text = toTrackid;
                _mygrid.Children.Add(Label11, 0, rownum);
                Grid.SetColumnSpan(Label11, 1);

                Label12 = MakeALabel(TextAlignment.Start);
                Label12.Text = toSourceName;
                _mygrid.Children.Add(Label12, nameidx, rownum);
                Grid.SetColumnSpan(Label12, namecolumnspan);
                rownum++;
            }


            // A header row captioning the grey column with beforestr and the current column with
            // "This Tx:"; it appears only when before was not cleared.
            if (!string.IsNullOrEmpty(before))
            {
                var label = MakeALabel(TextAlignment.Center);
                label.TextColor = Color.Gray;
                label.Text = beforestr;
                _mygrid.Children.Add(label, 1, rownum);
                Grid.SetColumnSpan(label, 1);

                var label2 = MakeALabel(TextAlignment.Center);
                label2.Text = "This Tx:";
                _mygrid.Children.Add(label2, 2, rownum);
                Grid.SetColumnSpan(label2, 1);
                rownum++;
            }

            // The row appears when start or before is non-empty. The non-short-circuit & gives the
            // same result as && here, because both operands are plain string tests.
            if (!(String.IsNullOrEmpty(start) & (String.IsNullOrEmpty(before))))
            {
                Label13 = MakeALabel(TextAlignment.Center);
                Label13.Text = ("Start Qty:");
                _mygrid.Children.Add(Label13, 0, rownum);
                Grid.SetColumnSpan(Label13, 1);

                var label = MakeALabel(TextAlignment.Center);
                label.TextColor = Color.Gray;
                label.Text = before;
                _mygrid.Children.Add(label, prevvaluecolumnidx, rownum);
                Grid.SetColumnSpan(label, prevvaluecolspan);

                Label14 = MakeALabel(TextAlignment.Center);
                Label14.Text = start;
                _mygrid.Children.Add(Label14, currentvaluecolumnidx, rownum);
                Grid.SetColumnSpan(Label14, currentvaluecolspan);

                rownum++;
            }

            // The Trans. Qty row is always drawn; change may be empty, leaving column 2 blank.
            Label8 = MakeALabel(TextAlignment.Center);
            Label8.Text = ("Trans. Qty:");
            _mygrid.Children.Add(Label8, 0, rownum);
            Grid.SetColumnSpan(Label8, 1);

            // The grey earlier value appears only when the else branch above set beforechanges.
            if (!string.IsNullOrEmpty(beforechanges))
            {
                Label9 = MakeALabel(TextAlignment.Center);
                Label9.TextColor = Color.Gray;
                Label9.Text = beforechanges;
                _mygrid.Children.Add(Label9, prevvaluecolumnidx, rownum);
                Grid.SetColumnSpan(Label9, prevvaluecolspan);
            }

            Label10 = MakeALabel(TextAlignment.Center);
            Label10.Text = change;
            _mygrid.Children.Add(Label10, currentvaluecolumnidx, rownum);
            Grid.SetColumnSpan(Label10, currentvaluecolspan);
            rownum++;

            // Shown when either this transaction's unsaleable or the source's earlier value is
            // non-empty, with the earlier value grey in column 1.
            if (!(String.IsNullOrEmpty(unsaleable) & String.IsNullOrEmpty(before_un)))
            {
                Label11 = MakeALabel(TextAlignment.Center);
                Label11.Text = ("Unsaleable:");
                _mygrid.Children.Add(Label11, 0, rownum);
                Grid.SetColumnSpan(Label11, 1);

                var label = MakeALabel(TextAlignment.Center);
                label.TextColor = Color.Gray;
                label.Text = before_un;
                _mygrid.Children.Add(label, prevvaluecolumnidx, rownum);
                Grid.SetColumnSpan(label, prevvaluecolspan);

                Label13 = MakeALabel(TextAlignment.Center);
                Label13.Text = unsaleable;
                _mygrid.Children.Add(Label13, currentvaluecolumnidx, rownum);
                Grid.SetColumnSpan(Label13, currentvaluecolspan);
                rownum++;
            }

            // Same rule as the Unsaleable row, for reserved quantities.
            if (!(String.IsNullOrEmpty(reserved) & String.IsNullOrEmpty(before_res)))
            {
                Label14 = MakeALabel(TextAlignment.Center);
                Label14.Text = ("Reserved:");
                _mygrid.Children.Add(Label14, 0, rownum);
                Grid.SetColumnSpan(Label14, 1);

                var label = MakeALabel(TextAlignment.Center);
                label.TextColor = Color.Gray;
                label.Text = before_res;
                _mygrid.Children.Add(label, prevvaluecolumnidx, rownum);
                Grid.SetColumnSpan(label, prevvaluecolspan);

                Label16 = MakeALabel(TextAlignment.Center);
                Label16.Text = reserved;
                _mygrid.Children.Add(Label16, currentvaluecolumnidx, rownum);
                Grid.SetColumnSpan(Label16, currentvaluecolspan);
                rownum++;
            }

            // Always drawn. The grey earlier figure appears only when current was set, and the
            // bold figure spans columns 3 and 4; for Notes and unmatched types availableStr is
            // empty.
            Label17 = MakeALabel(TextAlignment.Center);
            Label17.Text = "Available:";
            _mygrid.Children.Add(Label17, 0, rownum);
            Grid.SetColumnSpan(Label17, 1);
            if (!string.IsNullOrEmpty(current))
            {
                Label18 = MakeALabel(TextAlignment.Center);
                Label18.TextColor = Color.Gray;
                Label18.Text = current;
                _mygrid.Children.Add(Label18, prevvaluecolumnidx, rownum);
                Grid.SetColumnSpan(Label18, prevvaluecolspan);
            }
            Label19 = MakeALabel(TextAlignment.Center);
            Label19.FontAttributes = FontAttributes.Bold;
            Label19.Text = availableStr;
            _mygrid.Children.Add(Label19, qtyidx, rownum);
            Grid.SetColumnSpan(Label19, qtycolspan);
            rownum++;

            // The optional detail rows below follow one pattern: a caption in column 0 and a value
            // across columns 1 to 4, added only when the value string is non-empty.
            if (!(String.IsNullOrEmpty(reasonStr)))
            {
                Label20 = MakeALabel(TextAlignment.Center);
                Label20.Text = ("Reason:");
                _mygrid.Children.Add(Label20, 0, rownum);
                Grid.SetColumnSpan(Label20, 1);

                var label20a = MakeALabel(TextAlignment.Start);
                label20a.Text = reasonStr;
                _mygrid.Children.Add(label20a, 1, rownum);
                Grid.SetColumnSpan(label20a, namecolumnspan);
                rownum++;
            }

            if (!(String.IsNullOrEmpty(productionTypeStr)))
            {
                var label20b = MakeALabel(TextAlignment.Center);
                label20b.Text = ("Production Type:");
                _mygrid.Children.Add(label20b, 0, rownum);
                Grid.SetColumnSpan(label20b, 1);

                var label20c = MakeALabel(TextAlignment.Start);
                label20c.Text = productionTypeStr;
                _mygrid.Children.Add(label20c, 1, rownum);
                Grid.SetColumnSpan(label20c, namecolumnspan);
                rownum++;
            }

            if (!(String.IsNullOrEmpty(strSLocsegDescr)))
            {
                var label20b = MakeALabel(TextAlignment.Center);
                // The caption text comes from CPGlobals.Settings rather than a fixed string, as it
                // does for the plant date and sell date rows below.
                label20b.Text = (CPGlobals.Settings.Iseg01Label);
                _mygrid.Children.Add(label20b, 0, rownum);
                Grid.SetColumnSpan(label20b, 1);

                var label20c = MakeALabel(TextAlignment.Start);
                label20c.Text = strSLocsegDescr;
                _mygrid.Children.Add(label20c, 1, rownum);
                Grid.SetColumnSpan(label20c, namecolumnspan);
                rownum++;
            }

            if (!(String.IsNullOrEmpty(strSCatDescr)))
            {
                var label20b = MakeALabel(TextAlignment.Center);
                label20b.Text = ("Category:");
                _mygrid.Children.Add(label20b, 0, rownum);
                Grid.SetColumnSpan(label20b, 1);

                var label20c = MakeALabel(TextAlignment.Start);
                label20c.Text = strSCatDescr;
                _mygrid.Children.Add(label20c, 1, rownum);
                Grid.SetColumnSpan(label20c, namecolumnspan);
                rownum++;
            }
            if (!(String.IsNullOrEmpty(strDRowSeqStr)))
            {
                var label20b = MakeALabel(TextAlignment.Center);
                label20b.Text = ("Row:");
                _mygrid.Children.Add(label20b, 0, rownum);
                Grid.SetColumnSpan(label20b, 1);

                var label20c = MakeALabel(TextAlignment.Start);
                label20c.Text = strDRowSeqStr;
                _mygrid.Children.Add(label20c, 1, rownum);
                Grid.SetColumnSpan(label20c, namecolumnspan);
                rownum++;
            }

            if (!(String.IsNullOrEmpty(strPickOrder)))
            {
                var label20b = MakeALabel(TextAlignment.Center);
                label20b.Text = ("Pick Order:");
                _mygrid.Children.Add(label20b, 0, rownum);
                Grid.SetColumnSpan(label20b, 1);

                var label20c = MakeALabel(TextAlignment.Start);
                label20c.Text = strPickOrder;
                _mygrid.Children.Add(label20c, 1, rownum);
                Grid.SetColumnSpan(label20c, namecolumnspan);
                rownum++;
            }

            if (!(String.IsNullOrEmpty(strDPlant)))
            {
                var label20b = MakeALabel(TextAlignment.Center);
                label20b.Text = (CPGlobals.Settings.PlantDateLabel + ":");
                _mygrid.Children.Add(label20b, 0, rownum);
                Grid.SetColumnSpan(label20b, 1);

                var label20c = MakeALabel(TextAlignment.Start);
                label20c.Text = strDPlant;
                _mygrid.Children.Add(label20c, 1, rownum);
                Grid.SetColumnSpan(label20c, namecolumnspan);
                rownum++;
            }

            if (!(String.IsNullOrEmpty(strDSell)))
            {
                var label20b = MakeALabel(TextAlignment.Center);
                label20b.Text = (CPGlobals.Settings.SellDateLabel + ":");
                _mygrid.Children.Add(label20b, 0, rownum);
                Grid.SetColumnSpan(label20b, 1);

                var label20c = MakeALabel(TextAlignment.Start);
                label20c.Text = strDSell;
                _mygrid.Children.Add(label20c, 1, rownum);
                Grid.SetColumnSpan(label20c, namecolumnspan);
                rownum++;
            }

        }

        /// <summary>
        /// Adds one row for each non-empty note field, starting at startrowidx. It does nothing
        /// unless the destination's NotesFlagStr has text, and that value must not be null because
        /// its Length is read. Here notes are looked up by FromTrackid, while OnDelete looks them
        /// up by the transaction.
        /// </summary>
        private void AddNotes(int startrowidx)
        {
            int rownum = startrowidx;
            if (CellItem.ToPrdtl2.NotesFlagStr.Length > 0)
            {
                var notes = InventoryLib.Repository.NotesDB.FindNotes(CellItem.FromTrackid);
                // No notes record means no rows are added, leaving only the identity rows.
                if (notes != null)
                {
                    if (!String.IsNullOrEmpty(notes.Notes))
                    {
                        Label19 = MakeALabel(TextAlignment.Center);
                        Label19.Text = ("Notes: ");
                        _mygrid.Children.Add(Label19, 0, rownum);
                        Grid.SetColumnSpan(Label19, 1);
                        var notesValueLabel = MakeALabel(TextAlignment.Start);
                        notesValueLabel.Text = (String.IsNullOrEmpty(notes.Notes)) ? "" : notes.Notes;
                        _mygrid.Children.Add(notesValueLabel, 1, rownum);
                        Grid.SetColumnSpan(notesValueLabel, namecolumnspan);
                        rownum++;
                    }

                    // Notes1 to Notes3 and Spec01 each get their own row in a fixed order, and
                    // empty fields are skipped without leaving gaps.
                    if (!String.IsNullOrEmpty(notes.Notes1))
                    {
                        Label20 = MakeALabel(TextAlignment.Center);
                        Label20.Text = ("Notes1: ");
                        _mygrid.Children.Add(Label20, 0, rownum);
                        Grid.SetColumnSpan(Label20, 1);
                        var notesValueLabel = MakeALabel(TextAlignment.Start);
                        notesValueLabel.Text = (String.IsNullOrEmpty(notes.Notes1)) ? "" : notes.Notes1;
                        _mygrid.Children.Add(notesValueLabel, 1, rownum);
                        Grid.SetColumnSpan(notesValueLabel, namecolumnspan);
                        rownum++;
                    }

                    if (!String.IsNullOrEmpty(notes.Notes2))
                    {
                        Label20 = MakeALabel(TextAlignment.Center);
                        Label20.Text = ("Notes2: ");
                        _mygrid.Children.Add(Label20, 0, rownum);
                        Grid.SetColumnSpan(Label20, 1);
                        var notesValueLabel = MakeALabel(TextAlignment.Start);
                        notesValueLabel.Text = (String.IsNullOrEmpty(notes.Notes2)) ? "" : notes.Notes2;
                        _mygrid.Children.Add(notesValueLabel, 1, rownum);
                        Grid.SetColumnSpan(notesValueLabel, namecolumnspan);
                        rownum++;
                    }

                    if (!String.IsNullOrEmpty(notes.Notes3))
                    {
                        Label20 = MakeALabel(TextAlignment.Center);
                        Label20.Text = ("Notes3: ");
                        _mygrid.Children.Add(Label20, 0, rownum);
                        Grid.SetColumnSpan(Label20, 1);
                        var notesValueLabel = MakeALabel(TextAlignment.Start);
                        notesValueLabel.Text = (String.IsNullOrEmpty(notes.Notes3)) ? "" : notes.Notes3;
                        _mygrid.Children.Add(notesValueLabel, 1, rownum);
                        Grid.SetColumnSpan(notesValueLabel, namecolumnspan);
                        rownum++;
                    }

                    // Spec01 is the last row a notes-only cell can get.
                    if (!(String.IsNullOrEmpty(notes.Spec01)))
                    {
                        Label20 = MakeALabel(TextAlignment.Center);
                        Label20.Text = ("Spec01: ");
                        _mygrid.Children.Add(Label20, 0, rownum);
                        Grid.SetColumnSpan(Label20, 1);
                        var notesValueLabel = MakeALabel(TextAlignment.Start);
                        notesValueLabel.Text = (String.IsNullOrEmpty(notes.Spec01)) ? "" : notes.Spec01;
                        _mygrid.Children.Add(notesValueLabel, 1, rownum);
                        Grid.SetColumnSpan(notesValueLabel, namecolumnspan);
                        rownum++;
                    }
                }
            }
        }
    }
}
