/*
 * Chooses German or English text from settings: English only when Language is exactly "en",
 * otherwise German, including null settings.
 */
namespace QuickStartGadget
{
    internal static class Localization
    {
        public static bool English(GadgetSettings settings)
        {
            return settings != null && settings.Language == "en";
        }

        public static string Pick(GadgetSettings settings, string german, string english)
        {
            return English(settings) ? english : german;
        }
    }
}
