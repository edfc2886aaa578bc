// Stand-in for ControlzEx: swaps the merged theme dictionary (…/Themes/<name>.xaml) of an application or element for the named one.
using System;
using System.Linq;
using System.Windows;

namespace ControlzEx.Theming
{
    public class ThemeManager
    {
        // Where themes live when neither the target nor the application has merged one yet.
        private const string DefaultThemeFolder = "pack://application:,,,/MahApps.Metro;component/Styles/Themes/";

        public static ThemeManager Current { get; } = new ThemeManager();

        public void ChangeTheme(Application app, string themeName)
        {
            if (app != null)
            {
                ChangeTheme(app.Resources, themeName);
            }
        }

        public void ChangeTheme(FrameworkElement frameworkElement, string themeName)
        {
            if (frameworkElement != null)
            {
                ChangeTheme(frameworkElement.Resources, themeName);
            }
        }

        private static void ChangeTheme(ResourceDictionary resources, string themeName)
        {
            var current = FindTheme(resources);
            // Unlike ControlzEx, which finds a named theme among its registered theme libraries,
            // this stub builds a pack address from the current theme's folder and the name, with a
            // .xaml ending.
            var folder = ThemeFolder(current) ?? ThemeFolder(FindTheme(Application.Current?.Resources)) ?? DefaultThemeFolder;
            ResourceDictionary theme;
            try
            {
                var source = new Uri(folder + themeName + ".xaml", UriKind.RelativeOrAbsolute);
                if (current != null && current.Source == source)
                {
                    return;
                }
                theme = new ResourceDictionary { Source = source };
            }
            catch (Exception)
            {
                // An unknown theme name leaves the current theme in place.
                return;
            }

            if (current != null)
            {
                resources.MergedDictionaries[resources.MergedDictionaries.IndexOf(current)] = theme;
            }
            else
            {
                resources.MergedDictionaries.Add(theme);
            }
        }

        private static ResourceDictionary FindTheme(ResourceDictionary resources) =>
            resources?.MergedDictionaries.LastOrDefault(d => d.Source != null && d.Source.OriginalString.Contains("/Themes/"));

        private static string ThemeFolder(ResourceDictionary theme)
        {
            var path = theme?.Source.OriginalString;
            return path?.Substring(0, path.LastIndexOf('/') + 1);
        }
    }
}
