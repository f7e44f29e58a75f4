/*
 * Android renderers for three custom Forms controls. The first is an entry with a styled
 * background, select-all on focus and restricted key input. The second is a read-only date field
 * that opens a native picker dialog, and the third is an editor with a resource-driven background.
 * The date renderer treats DateTime.MinValue as no date and shows empty text for it. Its dialog is
 * rebuilt on each open and remembers the starting date so Cancel can restore it.
 */
using System;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using GalleDor;
using GalleDor.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GalleDor.MyEntryField), typeof(GalleDor.MyEntryRenderer))]
[assembly: ExportRenderer(typeof(GalleDor.ExtendedDatePicker), typeof(GalleDor.androidDatePickerRenderer))]
[assembly: ExportRenderer(typeof(GalleDor.MyEditorField), typeof(GalleDor.MyEditorRenderer))]

namespace GalleDor
{
    public class MyEntryRenderer : EntryRenderer
    {
        public MyEntryRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Focusing the field selects all of its text, so typing replaces the previous
                // value.
                Control.SetSelectAllOnFocus(true);
                Control.Background = Context.GetDrawable(GalleDor.Droid.Resource.Drawable.form_background);
                Control?.SetPadding(10, 2, 10, 1);
                var entry = (MyEntryField)this.Element;
                if (entry != null)
                {
                    // Either horizontal or vertical centering sets Center gravity, which centers
                    // the text on both axes.
                    if (entry.HorizontalTextAlignment == Xamarin.Forms.TextAlignment.Center)
                        Control.Gravity = GravityFlags.Center;
                    if (entry.VerticalTextAlignment == "Center")
                        Control.Gravity = GravityFlags.Center;
                    // Only when the control already uses a digits listener is it replaced by one
                    // that accepts the digits plus ^ and #.
                    if (Control.KeyListener.GetType() == typeof(DigitsKeyListener))
                        Control.KeyListener = DigitsKeyListener.GetInstance("1234567890^#");
                    // The signed flag lets a minus sign be typed on the numeric keyboard.
                    if (entry.Keyboard == Keyboard.Numeric)
                        Control.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationNormal | Android.Text.InputTypes.NumberFlagSigned;

                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }



    public class androidDatePickerRenderer : ViewRenderer<ExtendedDatePicker, EditText>
    {
        Android.App.DatePickerDialog _dialog;
        DateTime _startdate;

        public androidDatePickerRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<ExtendedDatePicker> e)
        {
            base.OnElementChanged(e);

            // The native control is a plain EditText, so the date text is written manually below.
            SetNativeControl(new EditText(Context));
            if (Control == null || e.NewElement == null)
                return;

            Control.Click += OnPickerClick;

            if (Element.Date == DateTime.MinValue)
                Control.Text = "";
            else
                Control.Text = Element.Date.ToString(Element.Format);

            // Without a key listener the text cannot be typed, so the date changes only through
            // the dialog.
            Control.KeyListener = null;
            // The picker opens both when the field is tapped and when it gains focus.
            Control.FocusChange += OnPickerFocusChange;
            Control.Enabled = Element.IsEnabled;
        }

        void OnPickerFocusChange(object sender, FocusChangeEventArgs e)
        {
            if (e.HasFocus)
                ShowDatePicker();
        }

        void OnPickerClick(object sender, EventArgs e)
        {
            ShowDatePicker();

        }

        private void SetDate(DateTime date)
        {
            Element.Date = date;
            if (Element.Date == DateTime.MinValue)
            {
                Control.Text = "";
                return;
            }
            else
                Control.Text = Element.Date.ToString(Element.Format);
        }
        void ShowDatePicker()
        {
            // The date before editing is saved so that Cancel can put it back.
            _startdate = Element.Date;
            DateTime newDate;
            if (Element.Date == DateTime.MinValue)
            {
                // An unset date makes the dialog start at January 1 of the previous year; in year
                // Y it opens at year Y-1, month 1, day 1.
                newDate = new DateTime((DateTime.Today.Year - 1), 1, 1);
            }
            else
                newDate = Element.Date;
            var view = Element;
            _dialog = new Android.App.DatePickerDialog(
                Context,
                (o, e) =>
                {
                    view.Date = e.Date;
                    ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedProperty, false);
                    // Clearing focus matters because gaining focus opens the picker; the field can
                    // then be focused again to reopen it.
                    Control.ClearFocus();
                    _dialog = null;
                    return;
                },
                newDate.Year, newDate.Month - 1, newDate.Day);


            // Done commits the date shown in the picker through SetDate, which refreshes the text,
            // or empties it for MinValue.
            _dialog.SetButton("Done", (sender, e) =>
            {
                SetDate(_dialog.DatePicker.DateTime);
                return;
            });
            _dialog.SetButton2("Cancel", (sender, e) =>
            {
                this.Element.Date = _startdate;
                SetDate(this.Element.Date);
                return;
            });
            _dialog.SetButton3("Today", (sender, e) =>
            {
                Element.Date = DateTime.Today;
                // Today updates the element, the open dialog's picker and the field text together.
                _dialog.DatePicker.DateTime = DateTime.Today;
                Control.Text = Element.Date.ToString(Element.Format);
                return;
            });

            _dialog.Show();
        }
    }


    public class MyEditorRenderer : EditorRenderer
    {
        public MyEditorRenderer(Context context) : base(context)
        { }


        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // The editableColor resource must exist and be a Forms Color; it is converted into
                // an Android drawable for the background.
                Color color = (Color)Xamarin.Forms.Application.Current.Resources["editableColor"];
                Control.Background = new ColorDrawable(color.ToAndroid());
                Control?.SetPadding(10, 2, 10, 1);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
