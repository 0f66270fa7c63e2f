/*
 * Maps resource keys to colours for one named theme: subclasses fill the map in SetupTheme, which
 * the constructor calls, and applying copies every entry into the running application's resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dordetro.Core.Model.Themes
{
    public abstract class AbstractTheme
    {
        public string ThemeName {get;}
        public  Dictionary<string, Color> ThemeValues = new Dictionary<string, Color>();

        public AbstractTheme(string themeName)
        {
            ThemeName = themeName;
            SetupTheme();
        }

        public void ApplyTheme()
        {
            foreach (var entry in ThemeValues)
            {
                // Indexer assignment overwrites a key that is already present instead of throwing.
                Application.Current.Resources[entry.Key] = entry.Value;
            }
        }

        public abstract void SetupTheme();
    }
}
