namespace GalleDor
{
    /// <summary>
    /// The platform's soft keyboard, reached through DependencyService.
    /// </summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
