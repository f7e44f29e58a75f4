/*
 * Quantity setters keep the text as typed and push the parsed value into the transaction on each
 * change, so AvailableStr can be re-read at once. Save runs Check, which tests the fields in a
 * fixed order and stops at the first failure. Only after that does Save store through the
 * transaction repository. Cancel deletes what an earlier Save stored, using the transaction's Id
 * to tell whether one happened. The txtype strings "Adj" and "Loss" select the quantity and
 * location rules.
 */
using System;
using System.Globalization;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// Binding context of the Loss, Adjustment and Move pages: one Transaction of that type made
    /// from the downloaded record fromid. Nothing is stored until Save.
    /// </summary>
    public class B3_TransactionViewModel : B3_EntryViewModel
    {
        /// <summary>
        /// Compared against "Adj" and "Loss" exactly. Any other type, such as "Move", gets the
        /// default rules: a positive quantity and a chosen location.
        /// </summary>
        private string _txtype;
        private string _qtystr = "";
        private string _unsaleablestr = "";
        private string _reservedstr = "";
        private bool _isadjustpanelvisible = false;
        private string _errormessage = "";

        public B3_TransactionViewModel(int fromid, string txtype)
        {
            Prdtl2 prdtl2 = Repository.Prdtl2DB.GetPrdtl2(fromid);
            if (prdtl2 == null)
            {
                // Fails at construction instead of leaving _transaction null, which every
                // base-class property would dereference.
                throw new Exception("B3_TransactionViewModel: no record with Id " + fromid.ToString() + ".");
            }
            _txtype = txtype;
            _transaction = new Transaction(prdtl2, txtype);
        }

        #region Display values
        public string TrackId
        {
            get { return _transaction.FromTrackid; }
        }

        public string PlantName
        {
            get { return _transaction.FromPlant; }
        }

        public string FromLocationName
        {
            get { return _transaction.FromSourceName; }
        }

        public string PrevQtyStr
        {
            get { return _transaction.PrevQtyStr; }
        }

        public string AvailableStr
        {
            get { return _transaction.ToAvailableStr; }
        }

        public string ErrorMessage
        {
            get { return _errormessage; }
        }
        #endregion

        #region Quantities typed by the user
        /// <summary>
        /// Kept as typed. Loss and Move: the quantity lost or moved. Adj: the signed change,
        /// which becomes both AdjustedQty and Qty. What does not read as a number counts as 0
        /// until Save reports it.
        /// </summary>
        public string QtyStr
        {
            get { return _qtystr; }
            set
            {
                if (_qtystr == value)
                    return;
                // The text is stored before parsing, so the field shows exactly what was typed,
                // such as "12a", while the transaction gets 0 for it.
                _qtystr = value;
                double qty;
                if (!ReadNumber(value, out qty))
                {
                    qty = 0;
                }
                // For Loss and Move, AdjustedQty is not touched here.
                if (_txtype == "Adj")
                {
                    _transaction.AdjustedQty = qty;
                }
                _transaction.Qty = qty;
                OnPropertyChanged("QtyStr");
                // AvailableStr is computed by the transaction from these quantities, so every
                // quantity setter raises it.
                OnPropertyChanged("AvailableStr");
            }
        }

        public string UnsaleableStr
        {
            get { return _unsaleablestr; }
            set
            {
                if (_unsaleablestr == value)
                    return;
                _unsaleablestr = value;
                double unsaleable;
                if (!ReadNumber(value, out unsaleable))
                {
                    unsaleable = 0;
                }
                _transaction.ToUnsalable = unsaleable;
                OnPropertyChanged("UnsaleableStr");
                OnPropertyChanged("AvailableStr");
            }
        }

        public string ReservedStr
        {
            get { return _reservedstr; }
            set
            {
                if (_reservedstr == value)
                    return;
                _reservedstr = value;
                double reserved;
                if (!ReadNumber(value, out reserved))
                {
                    reserved = 0;
                }
                _transaction.ToReserved = reserved;
                OnPropertyChanged("ReservedStr");
                OnPropertyChanged("AvailableStr");
            }
        }

        /// <summary>An empty entry reads as 0.</summary>
        private static bool ReadNumber(string text, out double number)
        {
            number = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }
            // Uses the device culture, so "1,5" reads as 1.5 where the comma is the decimal
            // separator. NumberStyles.Number admits a leading sign, so "-3" reads as -3 for an
            // adjustment.
            return double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out number);
        }
        #endregion

        #region Choices: codes set by the pages' choosers, " " = none
        public string Reason
        {
            get { return _transaction.Reason; }
            set
            {
                // Same trim-and-look-up as LocationStr: when FindReason returns null the reason id
                // becomes -1.
                InventoryLib.Reason reason = Repository.ReasonDB.FindReason(value?.Trim());
                _transaction.ToReasonId = reason == null ? -1 : reason.Id;
                OnPropertyChanged("Reason");
                OnPropertyChanged("ReasonName");
            }
        }

        public string ReasonName
        {
            get { return _transaction.ReasonStr; }
        }

        #endregion

        #region Adjustment panel
        public bool IsAdjustPanelVisible
        {
            get { return _isadjustpanelvisible; }
        }

        public bool IsAdjustPanelHidden
        {
            get { return !_isadjustpanelvisible; }
        }

        public void ToggleAdjustPanel()
        {
            // Flips a view-only flag and changes nothing in the transaction. Both properties are
            // raised so paired visible and hidden bindings stay opposite.
            _isadjustpanelvisible = !_isadjustpanelvisible;
            OnPropertyChanged("IsAdjustPanelVisible");
            OnPropertyChanged("IsAdjustPanelHidden");
        }
        #endregion

        /// <summary>
        /// Checks the entries and stores the transaction. Returns "" when stored; otherwise the
        /// name of the field that stops it, with ErrorMessage set. Saving again updates the same
        /// transaction.
        /// </summary>
        public string Save()
        {
            string field = Check();
            if (field.Length == 0)
            {
                try
                {
                    Repository.TransactionDB.SaveTransaction(_transaction);
                }
                catch (Exception ex)
                {
                    // A store failure is reported like a validation failure, under the field name
                    // "Transaction", so callers handle both the same way.
                    field = "Transaction";
                    _errormessage = "The transaction could not be stored: " + ex.Message;
                }
            }
            // Raised on success too, so a message from an earlier failed attempt leaves the page,
            // since Check reset it to empty.
            OnPropertyChanged("ErrorMessage");
            return field;
        }

        private string Check()
        {
            // Cleared first, so the message only ever describes the latest check.
            _errormessage = "";
            double number;
            // Examples: Loss with "0" or an empty field fails, since empty reads as 0. Adj with
            // "-3" or an empty field passes. "abc" fails for every type.
            if (!ReadNumber(_qtystr, out number) || ((_txtype != "Adj") && (number <= 0)))
            {
                _errormessage = (_txtype == "Adj") ? "The quantity must be a number." : "The quantity must be a number greater than 0.";
                return "Quantity";
            }
            if (!ReadNumber(_unsaleablestr, out number) || (number < 0))
            {
                _errormessage = "Unsaleable must be a number, 0 or more.";
                return "Unsaleable";
            }
            if (!ReadNumber(_reservedstr, out number) || (number < 0))
            {
                _errormessage = "Reserved must be a number, 0 or more.";
                return "Reserved";
            }
            // A Loss needs no destination location; every other type must have one chosen. This is
            // checked last, after all quantities.
            if ((_txtype != "Loss") && (_transaction.ToLocationId < 0))
            {
                _errormessage = "Choose a location.";
                return "Location";
            }
            return "";
        }

        /// <summary>Leaves nothing stored: a transaction this page saved is taken back.</summary>
        public void Cancel()
        {
            // An Id of 0 or more marks a stored transaction. Resetting it to -1 makes a second
            // Cancel do nothing.
            if (_transaction.Id >= 0)
            {
                Repository.TransactionDB.DeleteTransaction(_transaction);
                _transaction.Id = -1;
            }
        }
    }
}
