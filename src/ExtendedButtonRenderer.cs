using Android.Content;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GalleDor.ExtendedButton), typeof(GalleDor.ExtendedButtonRenderer))]

namespace GalleDor
{
    /// <summary>
    /// Applies the ExtendedButton's string alignment settings to the native button's gravity.
    /// </summary>
    public class ExtendedButtonRenderer : ButtonRenderer
    {
        public ExtendedButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            UpdateTextAlignment();
        }

        void UpdateTextAlignment()
        {
            var extendedButton = Element as ExtendedButton;
            if (extendedButton is null)
                return;
            // Unrecognised or unset alignment strings leave the text centred on both axes.
            var gravity = GravityFlags.CenterHorizontal;
            var gravityv = GravityFlags.CenterVertical;
            if (extendedButton.HorizontalTextAlignment == "Start")
                gravity = GravityFlags.Start;
            else if (extendedButton.HorizontalTextAlignment == "Center")
                gravity = GravityFlags.CenterHorizontal;
            else if (extendedButton.HorizontalTextAlignment == "End")
                gravity = GravityFlags.End;
            if (extendedButton.VerticalTextAlignment == "Start")
                gravityv = GravityFlags.Top;
            else if (extendedButton.VerticalTextAlignment == "Center")
                gravityv = GravityFlags.CenterVertical;
            else if (extendedButton.VerticalTextAlignment == "End")
                gravityv = GravityFlags.Bottom;
            // Horizontal and vertical flags are combined, so setting one axis never resets the
            // other.
            Control.Gravity = gravity  | gravityv;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Re-applies gravity when alignment changes after the control is created.
            if (e.PropertyName == "HorizontalTextAlignment" || e.PropertyName == "VerticalTextAlignment")
                UpdateTextAlignment();
        }
    }
}
