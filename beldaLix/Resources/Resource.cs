// The ids of the app's resources, as Xamarin.Android would generate them from Resources/.
namespace beldaLix
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 0x7f020000;
            public const int marker_setlocation = 0x7f020001;
        }
    }
}
