/*
 * Declares an internal sealed Settings class whose constructor and two setting event handlers all
 * have empty bodies.
 */
using System.ComponentModel;
using System.Configuration;

namespace rxassist_wpf.Properties
{
    internal sealed class Settings
    {
        public Settings()
        {
        }

        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
        {
        }
    }
}
