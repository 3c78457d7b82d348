using FreeTrial.Services;

namespace FreeTrial.Web.UI
{
    /// <summary>
    /// Adjusts the theme stylesheet to the settings.
    /// </summary>
    public class StylesheetGenerator
    {
        /// <summary>
        /// Sets the Material Icons font to the variant of the setting ui.theme.icons, e.g. Outlined.
        /// </summary>
        public static string ConfigureMaterialIconFont(string css)
        {
            string icons = (string)ApplicationServicesBase.TryGetJsonProperty(ApplicationServicesBase.Current.DefaultSettings, "ui.theme.icons");
            if (string.IsNullOrEmpty(icons))
            {
                return css;
            }
            return css.Replace("'Material Icons'", "'Material Icons " + icons + "'");
        }
    }
}
