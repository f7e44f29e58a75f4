using Xamarin.Forms;

namespace GalleDor
{
    /// <summary>
    /// An Entry whose VerticalTextAlignment is a string ("Center" centres the text), read by its
    /// Android renderer.
    /// </summary>
    public class MyEntryField : Entry
    {
        public static new readonly BindableProperty VerticalTextAlignmentProperty =
            BindableProperty.Create(nameof(VerticalTextAlignment), typeof(string), typeof(MyEntryField), null);

        public new string VerticalTextAlignment
        {
            get { return (string)GetValue(VerticalTextAlignmentProperty); }
            set { SetValue(VerticalTextAlignmentProperty, value); }
        }
    }
}
