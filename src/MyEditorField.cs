using Xamarin.Forms;

namespace GalleDor
{
    /// <summary>
    /// An Editor drawn by its Android renderer on the editable colour.
    /// </summary>
    public class MyEditorField : Editor
    {
    }
}
