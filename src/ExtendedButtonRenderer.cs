/*
 * Android renderer for ExtendedButton that turns its string text-alignment properties into native
 * gravity flags on the button. Alignment is applied when the element is attached and again
 * whenever either alignment property changes.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GalleDor.ExtendedButton), typeof(GalleDor.ExtendedButtonRenderer))]

namespace GalleDor
{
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
            // Returns early when the element is not an ExtendedButton, leaving the native gravity
            // unchanged.
            var extendedButton = Element as ExtendedButton;
            if (extendedButton is null)
                return;
            // Both axes default to centered, so any value other than Start, Center or End leaves
            // that axis centered. Vertical Start and End map to Top and Bottom.
            var horizontalGravity = GravityFlags.CenterHorizontal;
            var verticalGravity = GravityFlags.CenterVertical;
            if (extendedButton.HorizontalTextAlignment == "Start")
                horizontalGravity = GravityFlags.Start;
            else if (extendedButton.HorizontalTextAlignment == "Center")
                horizontalGravity = GravityFlags.CenterHorizontal;
            else if (extendedButton.HorizontalTextAlignment == "End")
                horizontalGravity = GravityFlags.End;
            if (extendedButton.VerticalTextAlignment == "Start")
                verticalGravity = GravityFlags.Top;
            else if (extendedButton.VerticalTextAlignment == "Center")
                verticalGravity = GravityFlags.CenterVertical;
            else if (extendedButton.VerticalTextAlignment == "End")
                verticalGravity = GravityFlags.Bottom;
            // The two axis flags are combined, e.g. horizontal End with vertical Start gives End |
            // Top, placing the text at the upper right.
            Control.Gravity = horizontalGravity  | verticalGravity;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "HorizontalTextAlignment" || e.PropertyName == "VerticalTextAlignment")
                UpdateTextAlignment();
        }
    }
}
