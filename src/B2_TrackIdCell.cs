/*
 * Shows one Prdtl2Bundle as a list row of labels bound by property name, arranged in a grid whose
 * shape depends on CPGlobals.DisplayType. When the binding context changes, the cell drops any
 * earlier MessagingCenter subscription and subscribes under a key built from the new item's
 * TrackId. When an Update message arrives on that key, it calls Refresh on the bound item. The
 * active key lives in _subscribeto, which is cleared whenever a subscription is removed: on a null
 * context, on a change of item, and in the finalizer.
 */
using System;
using Xamarin.Forms;

using GalleDor.InventoryLib;

namespace GalleDor
{
    public class B2_TrackIdCell : ViewCell
    {
        #region item control
        /// <summary>
        /// Shared by all instances; each constructor copies the current value into _serialnumber
        /// and then increments it, so the first cell gets 0 and the second gets 1.
        /// </summary>
        private static int _COUNTER = 0;

        /// <summary>
        /// Registered under the name "CellItem" with a two-way default mode;
        /// OnBindingContextChanged writes the cast binding context here, and the message handler
        /// calls Refresh through it.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(
            propertyName: "CellItem",
            returnType: typeof(Prdtl2Bundle),
            declaringType: typeof(B2_TrackIdCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public Prdtl2Bundle CellItem
        {
            get { return (Prdtl2Bundle)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
        #endregion

        Label TrackidLabel;
        Label PltnmeLabel;
        Label PlantDateLabel;
        Label SellDateLabel;
        Label QtyLabel;
        Label PrevQtyLabel;
        Label DescrLabel;
        Label RowSeqLabel;
        Label NotesLabel;

        /// <summary>
        /// Empty means no subscription is active; otherwise it holds "P" followed by the bound
        /// item's TrackId, so TrackId "A12" gives "PA12".
        /// </summary>
        string _subscribeto = "";
        // Holds a string which depends on the specific item in the DB
        // Provides the subscribe string for MessagingCenter
        int _serialnumber = -1;

        public B2_TrackIdCell()
        {
            // Post-increment: this cell gets the counter's old value, and the counter moves on by
            // one.
            _serialnumber = _COUNTER++;

            #region trackId
            TrackidLabel = new Label();
            // These bindings give a path but no source, so they resolve against the cell's
            // BindingContext, the item the list supplies for this row.
            TrackidLabel.SetBinding(Label.TextProperty, "TrackId");

            TrackidLabel.LineBreakMode = LineBreakMode.NoWrap;
            TrackidLabel.VerticalTextAlignment = TextAlignment.Center;
            // The fixed width and NoWrap mode keep the track id in a single line; a long id is cut
            // off rather than wrapped.
            TrackidLabel.WidthRequest = 75;

            // The style is looked up by key in the application resources, so "SmallText" (and
            // "TinyText" below) must exist before any cell is built.
            TrackidLabel.Style = (Style)Application.Current.Resources["SmallText"];
            #endregion


            #region plantName
            PltnmeLabel = new Label();
            PltnmeLabel.SetBinding(Label.TextProperty, "Pltnme");

            PltnmeLabel.LineBreakMode = LineBreakMode.NoWrap;
            PltnmeLabel.VerticalTextAlignment = TextAlignment.Center;

            PltnmeLabel.Style = (Style)Application.Current.Resources["SmallText"];
            #endregion


            #region rowSeq
            RowSeqLabel = new Label();
            // This label is placed in the grid only by the non-Large layout; in the Large layout
            // it is created and bound but not shown.
            RowSeqLabel.SetBinding(Label.TextProperty, "RowSeqStr");

            RowSeqLabel.HorizontalTextAlignment = TextAlignment.Start;
            RowSeqLabel.VerticalTextAlignment = TextAlignment.Center;

            RowSeqLabel.Style = (Style)Application.Current.Resources["SmallText"];
            #endregion

            #region prevQty
            PrevQtyLabel = new Label();
            PrevQtyLabel.SetBinding(Label.TextProperty, "PrevQtyStr");

            PrevQtyLabel.HorizontalTextAlignment = TextAlignment.End;
            PrevQtyLabel.VerticalTextAlignment = TextAlignment.Center;

            PrevQtyLabel.Style = (Style)Application.Current.Resources["SmallText"];
            // A locally set color takes precedence over the style's color, so the previous
            // quantity shows gray whatever "SmallText" sets.
            PrevQtyLabel.TextColor = Color.Gray;
            #endregion


            #region descr
            DescrLabel = new Label();
            DescrLabel.SetBinding(Label.TextProperty, "Description");

            DescrLabel.HorizontalTextAlignment = TextAlignment.Start;
            DescrLabel.VerticalTextAlignment = TextAlignment.Center;

            DescrLabel.Style = (Style)Application.Current.Resources["SmallText"];
            #endregion 

            #region notes
            NotesLabel = new Label();
            NotesLabel.SetBinding(Label.TextProperty, "NotesFlagStr");
            NotesLabel.HorizontalTextAlignment = TextAlignment.Center;
            NotesLabel.VerticalTextAlignment = TextAlignment.Center;
            NotesLabel.Style = (Style)Application.Current.Resources["TinyText"];
            #endregion 

            #region plantdate
            PlantDateLabel = new Label();
            PlantDateLabel.SetBinding(Label.TextProperty, "PlantDateStr");
            // set content horizontal layout alignment to start or end
            PlantDateLabel.LineBreakMode = LineBreakMode.NoWrap;
            PlantDateLabel.VerticalTextAlignment = TextAlignment.Center;
            PlantDateLabel.HorizontalTextAlignment = TextAlignment.Start;

            PlantDateLabel.Style = (Style)Application.Current.Resources["SmallText"];
            // The font attributes follow the item's PlantDateChanged value as mapped by
            // ChangedToFontAttributesConverter; the sell date and net quantity labels use the same
            // pattern with their own flags.
            PlantDateLabel.SetBinding(Label.FontAttributesProperty, new Binding("PlantDateChanged",
                           converter: new ChangedToFontAttributesConverter()));
            #endregion

            #region selldate
            SellDateLabel = new Label();
            SellDateLabel.SetBinding(Label.TextProperty, "SellDateStr");
            // set content horizontal layout alignment to start or end
            SellDateLabel.HorizontalTextAlignment = TextAlignment.End;
            SellDateLabel.VerticalTextAlignment = TextAlignment.Center;

            SellDateLabel.Style = (Style)Application.Current.Resources["SmallText"];
            SellDateLabel.SetBinding(Label.FontAttributesProperty, new Binding("SellDateChanged",
                           converter: new ChangedToFontAttributesConverter()));
            #endregion

            #region netqty
            QtyLabel = new Label();
            QtyLabel.SetBinding(Label.TextProperty, "NetQtyStr");
            QtyLabel.HorizontalTextAlignment = TextAlignment.End;
            QtyLabel.VerticalTextAlignment = TextAlignment.Center;
            QtyLabel.Style = (Style)Application.Current.Resources["SmallText"];
            QtyLabel.SetBinding(Label.FontAttributesProperty, new Binding("QtyChanged",
                            converter: new ChangedToFontAttributesConverter()));
            #endregion

            // Assemble Content Layout
            var ContentLayout = new Grid();
            // This is an exact, case-sensitive string match, so any other value, including null,
            // selects the three-row layout.
            if (CPGlobals.DisplayType == "Large")
            {
                // Row 0: TrackId, PltNme, Descr, PrevQty
                // Row 1: Notes, Plantdate, SellDate, Qty
                ContentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); // Row 0
                ContentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); // Row 1
                // Six equal columns, each one sixth of the width left after padding and spacing.
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }); // Trackid
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                // Grid.Children.Add takes the column first and then the row, so (1, 0) means
                // column 1 of row 0.
                ContentLayout.Children.Add(TrackidLabel, 0, 0);
                ContentLayout.Children.Add(PltnmeLabel, 1, 0);
                // The span is set after the label is added, and it widens the plant name over
                // columns 1 and 2; column 3 of row 0 holds the description.
                Grid.SetColumnSpan(PltnmeLabel, 2);
                ContentLayout.Children.Add(DescrLabel, 3, 0);
                ContentLayout.Children.Add(PrevQtyLabel, 4, 0);

                ContentLayout.Children.Add(NotesLabel, 0, 1);
                ContentLayout.Children.Add(PlantDateLabel, 1, 1);
                ContentLayout.Children.Add(SellDateLabel, 2, 1);
                // The net quantity sits in column 4, under the previous quantity, so the two
                // values line up. Column 3 of row 1 and all of column 5 get no child.
                ContentLayout.Children.Add(QtyLabel, 4, 1);

                // Thickness is left, top, right, bottom: 2 on each side and 7 above and below.
                ContentLayout.Padding = new Thickness(2, 7, 2, 7);
                ContentLayout.RowSpacing = 2;
            }
            else
            {
                // Row 0: TrackId, PltNme, PrevQty
                // Row 1: RowSeq, Descr
                // Row 2: Notes, Plantdate, SellDate, Qty

                ContentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); // Row 0
                ContentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); // Row 1
                ContentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); // Row 2
                // The column weights 1.4, 1.8, 1.8 and 1.4 total 6.4, so the outer columns each
                // get about 22% of the free width and the middle ones about 28%.
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.4, GridUnitType.Star) });
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.8, GridUnitType.Star) });
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.8, GridUnitType.Star) });
                ContentLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.4, GridUnitType.Star) });

                ContentLayout.Children.Add(TrackidLabel, 0, 0);
                ContentLayout.Children.Add(PltnmeLabel, 1, 0);
                // The plant name spans the two middle columns, which leaves column 3 for the
                // previous quantity.
                Grid.SetColumnSpan(PltnmeLabel, 2);
                ContentLayout.Children.Add(PrevQtyLabel, 3, 0);

                ContentLayout.Children.Add(RowSeqLabel, 0, 1);
                ContentLayout.Children.Add(DescrLabel, 1, 1);
                // The description also spans columns 1 and 2, so it lines up under the plant name.
                Grid.SetColumnSpan(DescrLabel, 2);

                ContentLayout.Children.Add(NotesLabel, 0, 2);
                ContentLayout.Children.Add(PlantDateLabel, 1, 2);
                ContentLayout.Children.Add(SellDateLabel, 2, 2);
                ContentLayout.Children.Add(QtyLabel, 3, 2);

                ContentLayout.Padding = new Thickness(2, 7, 2, 7);
                ContentLayout.RowSpacing = 2;
            }

            // The grid becomes the cell's only visual content.
            View = ContentLayout;
        }

        /// <summary>
        /// The order matters: the current subscription is compared, removed and then replaced, so
        /// at most one subscription per cell is held in _subscribeto at a time.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Watch for updates of this item

            base.OnBindingContextChanged();

            // A null context means the cell no longer shows an item, so any subscription is
            // removed and no new one is made.
            if (BindingContext == null)
            {
                #region unsubscribe
                // Stop subscribing for messages no matter what
                if (!String.IsNullOrEmpty(_subscribeto))
                {
                    Xamarin.Forms.MessagingCenter.Unsubscribe
                        <InventoryLib.Prdtl2Message>
                        (this, _subscribeto);
                    _subscribeto = "";
                }
                #endregion
            }
            else
            {
                // The cast throws if the context is not a Prdtl2Bundle.
                CellItem = (Prdtl2Bundle)BindingContext;

                #region refresh the cell
                // The early-return key is built from TrackId, as the subscription key below is.
                if ("P" + CellItem.TrackId == _subscribeto)
                {
                    // Resubscribe is the same as subscribed
                    return;
                }
                #endregion

                #region unsubscribe
                // Item has changed: Stop subscribing to prior notices
                if (!String.IsNullOrEmpty(_subscribeto))
                {
                    // The item changed, so messages for the old TrackId must stop before the key
                    // is replaced; otherwise an update for the old item would refresh the new one.
                    Xamarin.Forms.MessagingCenter.Unsubscribe
                        <InventoryLib.Prdtl2Message>
                        (this, _subscribeto);
                    _subscribeto = "";
                }
                #endregion

                #region resubscribe
                // Resubscribe is for the new item
                _subscribeto = "P" + CellItem.TrackId;
                // The type argument is the sender type, so msg is the object passed as sender to
                // MessagingCenter.Send under the same key; sends of other types do not reach this
                // handler.
                Xamarin.Forms.MessagingCenter.Subscribe
                        <InventoryLib.Prdtl2Message>
                            (this, _subscribeto, (msg) =>
                            {
                                if (msg != null)
                                {
                                    // Only Update operations refresh the item; messages with any
                                    // other operation value are ignored.
                                    if (msg.Operation.Value == InventoryLib.TxMessageType.Update.Value)
                                    {
                                        //
                                        // Just refresh the display - nothing below this level can change
                                        //
                                        CellItem.Refresh();
                                    }
                                }
                            });
                #endregion
            }
        }

        /// <summary>
        /// The finalizer runs only when the garbage collector collects the cell; it removes any
        /// subscription still recorded in _subscribeto.
        /// </summary>
        ~B2_TrackIdCell()
        {
            // Clean up
            if (!String.IsNullOrEmpty(_subscribeto))
            {
                Xamarin.Forms.MessagingCenter.Unsubscribe
                    <InventoryLib.Prdtl2Message>
                    (this, _subscribeto);
                _subscribeto = "";
            }

        }
    }
}
