/*
 * A dialog for four basic settings. The constructor copies them from App.basicSettingConfigBean
 * into the window's own fields, then makes the window its own DataContext so its controls bind to
 * the matching properties. Edits change only those fields; this class never writes them to the
 * settings bean. Confirme records whether OK closed the window, so the four values are meant to be
 * taken only when it is true.
 */
using System.Windows;
using System.Windows.Input;

namespace SymeLor.Windows
{
    /// <summary>
    /// BasicSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BasicSettingWindow : Window
    {
        /// <summary>
        /// Set to true only by the OK button; Cancel, Escape and closing from the title bar all
        /// leave it false.
        /// </summary>
        private bool confirme = false;

        private bool starWhenBoot = false;
        private bool autoConfigPriWhenStart = false;
        private bool autoLogin = false;
        private bool toStatusBarWhenClose = false;

        public BasicSettingWindow()
        {
            InitializeComponent();
            starWhenBoot = App.basicSettingConfigBean.BasicSettingStartWhenBoot;
            autoConfigPriWhenStart = App.basicSettingConfigBean.BasicSettingAutoConfigPriWhenStart;
            autoLogin = App.basicSettingConfigBean.BasicSettingAudoLogin;
            toStatusBarWhenClose = App.basicSettingConfigBean.BasicSettingToStatusBarWhenClose;
            // Comes after the fields are loaded because the properties raise no change events, so
            // values loaded after this line would not reach the bound controls.
            this.DataContext = this;
        }

        public bool StarWhenBoot
        {
            get { return starWhenBoot; }
            set { starWhenBoot = value; }
        }

        public bool AutoConfigPriWhenStart
        {
            get { return autoConfigPriWhenStart; }
            set { autoConfigPriWhenStart = value; }
        }

        public bool AutoLogin
        {
            get { return autoLogin; }
            set { autoLogin = value; }
        }

        public bool ToStatusBarWhenClose
        {
            get { return toStatusBarWhenClose; }
            set { toStatusBarWhenClose = value; }
        }

        public bool Confirme
        {
            get { return confirme; }
            set { confirme = value; }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            confirme = true;
            this.Close();
        }

        private void Button_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
