// Stand-in for the Android host: the Java types the app touches (Java.Lang.Object, Java.Util.Locale).
using System.Globalization;

namespace Android.Runtime
{
    public interface IJavaObject { }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            // A plain C# cast here; Xamarin's JavaCast checks the Java-side type and may return a
            // new wrapper.
            return (TResult)instance;
        }
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject { }
}

namespace Java.Util
{
    public class Locale
    {
        public string Language { get; }
        public string Country { get; }
        public Locale(string language, string country) { Language = language; Country = country; }

        public static Locale English = new Locale("en", "");
        public static Locale SimplifiedChinese = new Locale("zh", "CN");

        /// <summary>The device's locale: the process culture.</summary>
        public static Locale Default
        {
            get
            {
                var parts = CultureInfo.CurrentCulture.Name.Split('-');
                return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
            }
        }
    }
}
