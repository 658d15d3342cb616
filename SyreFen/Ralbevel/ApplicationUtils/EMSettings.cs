/*
 * Migrates settings from a previous version once, driven by a NeedUpgrade flag kept in the same
 * settings.
 */
using System.Configuration;
using System.Configuration.Provider;

namespace Ralbevel.ApplicationUtils
{
    public static class EMSettings
    {
        public static void DoUpgrade(ApplicationSettingsBase settings)
        {
            try
            {
                if ((bool)settings["NeedUpgrade"])
                {
                    settings.Upgrade();
                    // Clearing and saving the flag stops later calls from upgrading again.
                    settings["NeedUpgrade"] = false;
                    settings.Save();
                }
            }
            catch (SettingsPropertyNotFoundException exc)
            {
                throw exc;
            }
        }
    }
}
