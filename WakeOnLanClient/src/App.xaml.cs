/*
 * Exposes the application class with a static helper that reads a named appSettings value, or null
 * if the key is absent.
 */
using System.Configuration;
using System.Windows;

namespace WakeOnLanClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string GetAppSetting(string key)
        {
          return ConfigurationManager.AppSettings.Get(key);
        }
    }
}
