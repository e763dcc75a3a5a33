/*
 * Lazily creates the settings, loaded from the settings file or else defaulted, and pushes each
 * assigned settings object into the globals and pager type registries; constructing a converter
 * triggers the load, then saves the result.
 */
using Fendemex.Tools.QuanoVan.PagerObjects;
namespace Fendemex.Tools.QuanoVan
{
    public class Converter
    {
        private Settings settings;
        public Settings Settings
        {
            get
            {
                if (settings == null)
                {
                    settings = new Settings();

                    try
                    {
                        settings.Load(Settings.SettingsFileName);
                    }
                    catch
                    {
                        // Any exception while loading falls back to defaults.
                        settings.SetDefaults();
                    }

                    // Going through the setter also applies the globals and pager registrations.
                    this.Settings = settings;                    
                }
                return settings;
            }
            set
            {
                settings = value;
                Globals.Settings = value;
                Globals.MaxPagersPerFile = settings.MaxPagersPerOutputFile;
                PagerType.RegisterPagerTypes(settings.PagerTypes);
                PagerType.RegisterPagerTypesToIgnore(settings.PagerTypesToIgnore);
            }
        }

        public Converter()
        {
            Settings.Save(Settings.SettingsFileName);
        }
    }
}
