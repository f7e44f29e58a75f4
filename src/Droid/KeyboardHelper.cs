using Android.App;
using Android.Content;
using Android.Views.InputMethods;

[assembly: Xamarin.Forms.Dependency(typeof(GalleDor.Droid.KeyboardHelper))]

namespace GalleDor.Droid
{
    /// <summary>
    /// Hides the soft keyboard of the view that has the focus in the app's activity.
    /// </summary>
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            // Forms.Context is the activity MainActivity passes to Forms.Init. It is marked obsolete
            // but still set; Xamarin.Essentials.Platform.CurrentActivity is not used because
            // Platform.Init is never called.
            var activity = Xamarin.Forms.Forms.Context as Activity;
            var view = activity?.CurrentFocus;
            if (view == null)
                return;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }
    }
}
