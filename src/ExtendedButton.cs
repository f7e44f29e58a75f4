using Xamarin.Forms;

namespace GalleDor
{
    /// <summary>
    /// Button whose text alignment is given as "Start", "Center" or "End" on each axis. The Android
    /// renderer (ExtendedButtonRenderer) turns these into the native button's gravity; any other
    /// value leaves the text centred.
    /// </summary>
    public class ExtendedButton : Button
    {
        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(string), typeof(ExtendedButton), "Center");

        public static readonly BindableProperty VerticalTextAlignmentProperty =
            BindableProperty.Create(nameof(VerticalTextAlignment), typeof(string), typeof(ExtendedButton), "Center");

        public string HorizontalTextAlignment
        {
            get { return (string)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        public string VerticalTextAlignment
        {
            get { return (string)GetValue(VerticalTextAlignmentProperty); }
            set { SetValue(VerticalTextAlignmentProperty, value); }
        }
    }
}
