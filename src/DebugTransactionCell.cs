/*
 * Renders one inventory Transaction as a row in a list of transactions. When the cell gets a
 * binding context, it loads the Prdtl2 record named by the transaction's FromPrdtl2Id and fills a
 * six-column grid with labels whose layout depends on TransType ("Loss", "Adj", "New" or "Move").
 * A long-press or swipe Delete menu item asks for confirmation and then removes the transaction
 * through CPGlobals.TransactionRepository. The grid is built once in the constructor, and
 * OnBindingContextChanged adds children and extra rows to it. The Label fields are reassigned as
 * each row is built, so only the grid keeps every label.
 */
using System;

using GalleDor.InventoryLib;

using Xamarin.Forms;

namespace GalleDor
{
	public class DebugTransactionCell : ViewCell
	{
		/// <summary>
		/// Each of these fields holds only the most recently created label of its role, because the
		/// same field is reassigned for every detail row.
		/// </summary>
		Label TxTypeLabel;
		Label TrackIdLabel;
		Label Label2;
		Label Label3;
		Label Label4;
		Label Label5;
		Label Label6;
		Label Label7;
		Label Label8;
		/// <summary>
		/// Built once in the constructor and used as the cell's View, unless
		/// OnBindingContextChanged swaps in an error label.
		/// </summary>
		Grid _mygrid;
		/// <summary>
		/// The record that CellItem.FromPrdtl2Id points to. For "Adj" rows its OriginalValuesId
		/// gives the baseline record to compare against.
		/// </summary>
		Prdtl2 _fromprdtl2;

		/// <summary>
		/// Shows a Yes/No confirmation dialog and deletes the given transaction only when the user
		/// answers Yes. Answering No leaves the repository untouched.
		/// </summary>
		public async void OnDelete (Transaction victim)
		{
			var dlgconfirm = new Acr.UserDialogs.ConfirmConfig () {
			};
			dlgconfirm.SetTitle ("Just Checking");
			dlgconfirm.SetMessage ("Do you want to completely remove this transaction? It cannot be undone.");
			dlgconfirm.UseYesNo ();

				// ConfirmAsync returns true for Yes, so the delete call runs only after the user
				// agrees.
				var result =  await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync (dlgconfirm);
				if (result) {
				CPGlobals.TransactionRepository.DeleteTransaction (victim);
			}
		}


		/// <summary>
		/// Registers CellItem as a one-way bindable property that holds a Transaction and defaults
		/// to null.
		/// </summary>
		public static readonly BindableProperty ItemProperty = BindableProperty.Create (
			                                                       propertyName: "CellItem",
			                                                       returnType: typeof (Transaction),
			                                                       declaringType: typeof (DebugTransactionCell),
			                                                       defaultValue: default (Transaction),
			                                                       defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Wraps the bindable property. OnBindingContextChanged writes the current BindingContext
		/// into it, so the rest of the cell reads the transaction from here.
		/// </summary>
		public Transaction CellItem {
			get { return (Transaction)GetValue (ItemProperty); }
			set { SetValue (ItemProperty, value); }
		}

		public DebugTransactionCell ()
		{
			// Two auto-height rows and six star columns weighted 1.35, .75, 1, 1, 1 and 1, a total
			// of 6.1. The first column therefore gets about 22% of the width (1.35 / 6.1), and the
			// second about 12%. Column 0 holds the track id and type, column 1 holds the captions,
			// columns 3 and 4 hold text values, and column 5 holds right-aligned numbers.
			_mygrid = new Grid () {
				Padding = new Thickness (2, 7, 2, 7), 
				RowSpacing = 2,
				RowDefinitions = {
					new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) },
					new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) },
				},
				ColumnDefinitions = {
					new ColumnDefinition () { Width = new GridLength (1.35, GridUnitType.Star) },
					new ColumnDefinition () { Width = new GridLength (.75, GridUnitType.Star) },
					new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) },
				}
			};
			View = _mygrid;

			// delete swipe / longpress action
			var deleteMenuItem = new MenuItem () { Text = "Delete", IsDestructive = true };
			// Binding to "." makes the menu item's CommandParameter the cell's binding context,
			// which is the Transaction that the Clicked handler passes to OnDelete.
			deleteMenuItem.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));
			deleteMenuItem.Clicked += async (sender, e) => {
				var menuItem = (MenuItem)sender;
				OnDelete ((Transaction)menuItem.CommandParameter);
			};
			// Context actions appear on long-press or swipe, depending on the platform.
			ContextActions.Add (deleteMenuItem);

		}

		/// <summary>
		/// Every label in the grid comes from here: single-line, vertically centred and styled with
		/// the application's "SmallText" resource. The resource lookup needs Application.Current
		/// and that key to exist.
		/// </summary>
		Label MakeALabel ()
		{
			return new Label () {
				LineBreakMode = LineBreakMode.NoWrap,
				VerticalTextAlignment = TextAlignment.Center, 
				HorizontalTextAlignment = TextAlignment.Start,
				Style = (Style)Application.Current.Resources ["SmallText"],  // Special smaller type
			};
		}

		/// <summary>
		/// Rebuilds the cell's content each time the binding context changes. A null context adds
		/// nothing. A missing Prdtl2 record replaces the whole view with an error label. Otherwise
		/// the track id and type go into column 0, and a type-specific layout fills columns 1 to 5.
		/// </summary>
		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
			// The cast throws InvalidCastException if the binding context is anything other than a
			// Transaction or null.
			var transaction = CellItem = (Transaction)BindingContext;
			if (transaction == null)
				return;

			// The "Adj" case dereferences this record, so the null check below has to come before
			// the switch.
			_fromprdtl2 = CPGlobals.Prdtl2Repository.GetPrdtl2 (CellItem.FromPrdtl2Id);
			if (_fromprdtl2 == null) {
				var errorLabel = new Label ();	//in case a SQLite exception, just mention error
				errorLabel.Text = "ERROR! Fromprdtl2 not found!";
				View = errorLabel;
				return;
			}

			// n is the base row and stays 0, so n + row and row name the same grid row throughout.
			var n = 0;
			TrackIdLabel = MakeALabel ();
			TrackIdLabel.Text = CellItem.FromTrackid;
			_mygrid.Children.Add (TrackIdLabel, 0, n);

			TxTypeLabel = MakeALabel ();
			TxTypeLabel.Text = CellItem.TransType;
			_mygrid.Children.Add (TxTypeLabel, 0, n + 1);

			Prdtl2 original;
			int row;

			// make cell
			switch (CellItem.TransType) {
			// A loss shows its reason across columns 1 to 3 and its quantity in column 5, all on
			// the first row.
			case "Loss":
				Label2 = MakeALabel ();
				// A negative ToReasonId means no reason was recorded.
				if (CellItem.ToReasonId < 0) {
					Label2.Text = "No reason...";
				} else {
					Label2.Text = CellItem.ReasonStr;
				}
				_mygrid.Children.Add (Label2, 1, n);
				Grid.SetColumnSpan (Label2, 3);

				Label3 = MakeALabel ();
				Label3.HorizontalTextAlignment = TextAlignment.End;
				Label3.Text = CellItem.Qty.ToString ();
				_mygrid.Children.Add (Label3, 5, n);
				break;
			// An adjustment lists only the fields whose new value differs from the original
			// record, one field per row. A positive quantity is also listed. If the original
			// record cannot be found, the cell shows only the track id and type.
			case "Adj":
				row = 0;
				original = CPGlobals.Prdtl2Repository.GetPrdtl2 (_fromprdtl2.OriginalValuesId);
				if (original != null) {
					if (CellItem.Qty > 0) {
						Label2 = MakeALabel ();
						Label2.Text = "Quantity:";
						_mygrid.Children.Add (Label2, 1, n);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.HorizontalTextAlignment = TextAlignment.End;
						Label3.Text = CellItem.Qty.ToString ();
						_mygrid.Children.Add (Label3, 5, n);
						row++;
					}
					// Each listed field takes the next row, and every field after the first adds a
					// row definition. For example, with three changed fields the labels land in
					// rows 0, 1 and 2, and the row definitions grow from two to four.
					if (CellItem.ToSourceStr != original.Source) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = "Source:";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.Text = CellItem.ToSourceName;
						_mygrid.Children.Add (Label3, 3, n + row);
						Grid.SetColumnSpan (Label3, 2);
						row++;

					}
					if (CellItem.ToReserved != original.Reserved) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = "Reserved:";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.HorizontalTextAlignment = TextAlignment.End;
						Label3.Text = CellItem.ToReservedStr;
						_mygrid.Children.Add (Label3, 5, n + row);
						row++;
					}
					if (CellItem.ToUnsalable != original.Unsaleable) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = "Unsalable:";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.HorizontalTextAlignment = TextAlignment.End;
						Label3.Text = CellItem.ToUnsalableStr;
						_mygrid.Children.Add (Label3, 5, n + row);
						row++;
					}
					if (CellItem.ToReasonId >= 0) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = "Reason:";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.Text = CellItem.ReasonStr;
						_mygrid.Children.Add (Label3, 3, n + row);
						Grid.SetColumnSpan (Label3, 2);
						row++;

					}
					// The caption comes from the configurable Iseg01Label setting, not a fixed
					// word.
					if (CellItem.ToLocsegStr != original.Locseg) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = CPGlobals.Settings.Iseg01Label + ":";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.Text = CellItem.ToLocsegName;
						_mygrid.Children.Add (Label3, 3, n + row);
						Grid.SetColumnSpan (Label3, 2);
						row++;

					}
					if (CellItem.ToCategoryId != original.CategoryId) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = "Category:";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.Text = CellItem.ToCategoryDescr;
						_mygrid.Children.Add (Label3, 3, n + row);
						Grid.SetColumnSpan (Label3, 2);
						row++;

					}
					// Row and Pick Order values sit in column 3 without a span, unlike the other
					// text values, which span columns 3 and 4.
					if (CellItem.ToRowSeq != original.RowSeq) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = "Row:";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.Text = CellItem.ToRowSeqStr;
						_mygrid.Children.Add (Label3, 3, n + row);
						row++;
					}
					if (CellItem.ToPickOrder != original.PickOrder) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = "Pick Order:";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.Text = CellItem.ToPickOrderStr;
						_mygrid.Children.Add (Label3, 3, n + row);
						row++;

					}
					// Both date captions come from settings (PlantDateLabel and SellDateLabel),
					// and the comparison is against the original record's dates.
					if (CellItem.ToPlantDate != original.PlantDate) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = CPGlobals.Settings.PlantDateLabel + ":";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.Text = CellItem.ToPlantDateStr;
						_mygrid.Children.Add (Label3, 3, n + row);
						Grid.SetColumnSpan (Label3, 2);
						row++;
					}
					if (CellItem.ToSellDate != original.SellDate) {
						if (row > 0) {
							_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
						}

						Label2 = MakeALabel ();
						Label2.Text = CPGlobals.Settings.SellDateLabel + ":";
						_mygrid.Children.Add (Label2, 1, n + row);
						Grid.SetColumnSpan (Label2, 2);

						Label3 = MakeALabel ();
						Label3.Text = CellItem.ToSellDateStr;
						_mygrid.Children.Add (Label3, 3, n + row);
						Grid.SetColumnSpan (Label3, 2);
						row++;
					}
				}
				break;

			// A new transaction has no baseline to compare against, so each field is listed when
			// it holds a value. Empty strings, negative ids, zero or negative sequence numbers and
			// DateTime.MinValue all count as unset.
			case "New":
				// don't show the original
				row = 0;
				if (CellItem.Qty > 0) {
					Label2 = MakeALabel ();
					Label2.Text = "Quantity:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.HorizontalTextAlignment = TextAlignment.End;
					Label3.Text = CellItem.Qty.ToString ();
					// This uses n + row while the caption uses row alone. Because n is 0, both
					// land in the same row.
					_mygrid.Children.Add (Label3, 5, n + row);
					row++;
				}
				if (!string.IsNullOrEmpty (CellItem.ToSourceStr)) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Source:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.Text = CellItem.ToSourceName;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;

				}
				// Exactly one of these two rows always appears: the product when ToProductStr is
				// set, otherwise the plant name from ToPltnme.
				if (!string.IsNullOrEmpty (CellItem.ToProductStr)) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Product:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.HorizontalTextAlignment = TextAlignment.Start;
					Label3.Text = CellItem.ToProductStr;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;

				} else {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Plant:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.HorizontalTextAlignment = TextAlignment.Start;
					Label3.Text = CellItem.ToPltnme;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;
				}

				if (!string.IsNullOrEmpty(CellItem.ToProductionTypeDescr)) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Production:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.HorizontalTextAlignment = TextAlignment.Start;
					Label3.Text = CellItem.ToProductionTypeDescr;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;
				}

				// The -.001 threshold lets zero through, so a reserved amount of 0 is listed while
				// a negative marker such as -1 is hidden.
				if (CellItem.ToReserved > -.001) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Reserved:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.HorizontalTextAlignment = TextAlignment.End;
					Label3.Text = CellItem.ToReservedStr;
					_mygrid.Children.Add (Label3, 5, n + row);
					row++;
				}

				// Uses the same threshold as Reserved: 0 and above are listed, and negative values
				// are hidden.
				if (CellItem.ToUnsalable > -.001) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Unsalable:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.HorizontalTextAlignment = TextAlignment.End;
					Label3.Text = CellItem.ToUnsalableStr;
					_mygrid.Children.Add (Label3, 5, n + row);
					row++;
				}

				// A reason is shown only when ToReasonId is 0 or more, which matches the "no
				// reason" check in the Loss case.
				if (CellItem.ToReasonId >= 0) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Reason:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.Text = CellItem.ReasonStr;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;


				}
				if (!string.IsNullOrEmpty (CellItem.ToLocsegStr)) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = CPGlobals.Settings.Iseg01Label + ":";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.Text = CellItem.ToLocsegName;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;

				}
				// A category id of 0 counts as a real category, and only negative ids are skipped.
				if (CellItem.ToCategoryId >= 0) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Category:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.Text = CellItem.ToCategoryDescr;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;

				}
				// Row and Pick Order require a value above 0, so 0 counts as unset here, unlike
				// category ids.
				if (CellItem.ToRowSeq > 0) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Row:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.Text = CellItem.ToRowSeqStr;
					_mygrid.Children.Add (Label3, 3, row);
					row++;

				}
				if (CellItem.ToPickOrder > 0) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = "Pick Order:";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.Text = CellItem.ToPickOrderStr;
					_mygrid.Children.Add (Label3, 3, row);
					row++;

				}
				// DateTime.MinValue serves as "no date", so any later date is listed.
				if (CellItem.ToPlantDate > DateTime.MinValue) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = CPGlobals.Settings.PlantDateLabel + ":";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.Text = CellItem.ToPlantDateStr;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;

				}
				if (CellItem.ToSellDate > DateTime.MinValue) {
					if (row > 0) {
						_mygrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
					}

					Label2 = MakeALabel ();
					Label2.Text = CPGlobals.Settings.SellDateLabel + ":";
					_mygrid.Children.Add (Label2, 1, row);
					Grid.SetColumnSpan (Label2, 2);

					Label3 = MakeALabel ();
					Label3.Text = CellItem.ToSellDateStr;
					_mygrid.Children.Add (Label3, 3, row);
					Grid.SetColumnSpan (Label3, 2);
					row++;
				}
				break;
			// A move always uses the two rows from the constructor. The from-source and quantity
			// go on row 0, and the to-source goes on row 1, so no row definitions are added.
			case "Move":
				Label2 = MakeALabel ();
				Label2.Text = "Fr:";
				_mygrid.Children.Add (Label2, 1, 0);

				Label3 = MakeALabel ();
				Label3.Text = CellItem.FromSourceName;
				_mygrid.Children.Add (Label3, 2, 0);
				Grid.SetColumnSpan (Label3, 2);

				Label5 = MakeALabel ();
				Label5.HorizontalTextAlignment = TextAlignment.End;
				Label5.Text = CellItem.Qty.ToString ();
				_mygrid.Children.Add (Label5, 5, 0);

				Label4 = MakeALabel ();
				Label4.Text = "To:";
				// Column 1 of row 1 lines up under the "Fr:" caption, and the destination name
				// spans columns 2 and 3 like the source name above it.
				_mygrid.Children.Add (Label4, 1, 1);
				Label6 = MakeALabel ();
				Label6.Text = CellItem.ToSourceName;
				_mygrid.Children.Add (Label6, 2, 1);
				Grid.SetColumnSpan (Label6, 2);

				break;

			}//switch

		}//onbindingcontextchanged

	}
}
