/*
 * Holds the four built-in themes and copies the chosen theme's colours into the application
 * resources, remembering the requested name for CurrentTheme. SetupService must run first, because
 * it builds the list that ApplyTheme searches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dordetro.Core.Model.Themes;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Forms;

namespace Dordetro.Core.Services
{
    public class ThemeService : Prism.Mvvm.BindableBase, IThemeService
    {
        private readonly ILoggingService loggerFacade;
        private readonly IDordetroService dordetroService;

        public ThemeService(IDordetroService dordetroService, ILoggingService loggerFacade)
        {
            this.dordetroService = dordetroService;
            this.loggerFacade = loggerFacade;
        }

        public IList<AbstractTheme> AllThemes { get; set; }

        public void ApplyTheme(string theme)
        {
            // Names are compared exactly and case-sensitively. AllThemes is null until
            // SetupService runs, so calling this earlier throws NullReferenceException.
            var selectedTheme = AllThemes.FirstOrDefault(t => t.ThemeName.Equals(theme));

            // An unknown name changes nothing: no resources are written and currentTheme keeps its
            // previous value.
            if (selectedTheme == null)
            {
                return;
            }

            loggerFacade.Log("Applying Theme: " + theme, Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
            selectedTheme.ApplyTheme();
            currentTheme = theme;
        }

        private string currentTheme;

        public string CurrentTheme()
        {
            return currentTheme;
        }

        public void SetupService(string themeToUse)
        {
            // Makes sure a dictionary exists before AbstractTheme.ApplyTheme writes into
            // Application.Current.Resources.
            if (Application.Current.Resources == null)
            {
                Application.Current.Resources = new ResourceDictionary();
            }

            // Each call builds fresh theme instances, and each instance fills its colour map in
            // its constructor.
            AllThemes = new List<AbstractTheme>()
            {
                new DordetroTheme(),
                new DordetroNightTheme(),
                new MaterialBrandTheme(),
                new MaterialBrandThemeNight()
            };

            // A null name falls back to "vt", the DordetroTheme name.
            ApplyTheme(themeToUse ?? "vt");
            currentTheme = themeToUse;
            loggerFacade.Log("ThemeService started successfully", Prism.Logging.Category.Debug, Prism.Logging.Priority.Low);
        }
    }
}
