/*
 * Subclasses the Xamarin.Forms DatePicker without adding behavior; its constructor is empty.
 */
using Xamarin.Forms;

namespace GalleDor
{
    public class ExtendedDatePicker : DatePicker
    {
        public ExtendedDatePicker()
        {
        }
    }
}
