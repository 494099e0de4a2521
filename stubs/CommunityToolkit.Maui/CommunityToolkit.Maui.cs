// Replacement for CommunityToolkit.Maui, which no registry here serves: the builder call and the
// colour extensions that the app uses (it uses none of the toolkit's controls).
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    /// <summary>
    /// The colour with one channel replaced.
    /// </summary>
    public static class ColorConversionExtensions
    {
        public static Color WithRed(this Color color, double red) => new((float)red, color.Green, color.Blue, color.Alpha);

        public static Color WithGreen(this Color color, double green) => new(color.Red, (float)green, color.Blue, color.Alpha);

        public static Color WithBlue(this Color color, double blue) => new(color.Red, color.Green, (float)blue, color.Alpha);
    }
}
