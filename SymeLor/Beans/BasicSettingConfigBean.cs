/*
 * Wraps four start-up and window behaviour switches stored in Settings.Default, reading the stored
 * value on each get and saving the settings store on each set. BasicSettingWindow copies these
 * values into its own fields when it is built.
 */
using SymeLor.Properties;
using System.Windows;

namespace SymeLor.Beans
{
    public class BasicSettingConfigBean
    {
        public bool BasicSettingStartWhenBoot
        {
            get { return Settings.Default.BasicSettingStartWhenBoot; }
            set
            {
                Settings.Default.BasicSettingStartWhenBoot = value;
                Settings.Default.Save();
            }
        }

        public bool BasicSettingAutoConfigPriWhenStart
        {
            get { return Settings.Default.BasicSettingAutoConfigPriWhenStart; }
            set
            {
                Settings.Default.BasicSettingAutoConfigPriWhenStart = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// The name is spelled BasicSettingAudoLogin in both the property and the settings key, and
        /// BasicSettingWindow reads it under that name.
        /// </summary>
        public bool BasicSettingAudoLogin
        {
            get { return Settings.Default.BasicSettingAudoLogin; }
            set
            {
                Settings.Default.BasicSettingAudoLogin = value;
                Settings.Default.Save();
            }
        }

        public bool BasicSettingToStatusBarWhenClose
        {
            get { return Settings.Default.BasicSettingToStatusBarWhenClose; }
            set
            {
                Settings.Default.BasicSettingToStatusBarWhenClose = value;
                Settings.Default.Save();
            }
        }
    }
}
