/*
 * Logs the user in, either with a phone number and SMS code or automatically with a saved key, and
 * then swaps itself for the main window. Server calls run on pool threads, and their callbacks
 * come back to this window. So every UI change goes through Dispatcher.Invoke, and ShowLoading and
 * StopLoading can be called from any thread. Whichever path succeeds ends in EnterMainWindow,
 * which stores the returned key and rotation time before starting the rotation timer.
 */
using SymeLor.Beans;
using System.Threading.Tasks;
using System.Windows;

namespace SymeLor
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑: 手机号和验证码登录，或用保存的密钥自动登录
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            // Prefills the last phone number that logged in successfully.
            手机号输入框.Text = App.userKeepLogin.LastPhone;

            // 获取广告后刷新登录窗口的广告
            Task.Run(() =>
            {
                // The callback runs off the UI thread, so the new DataContext is built through the
                // Dispatcher.
                App.upServerAPI.UpdateAdvertiseAPI(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        DataContext = new LoginWindowDataContextBean();
                    });
                });
            });

            // 自动登录: 用上次保存的密钥验证，失败则留在登录窗口
            string apiKey = App.userKeepLogin.XAPIKey;
            // Auto-login is tried only when the setting is on and a key has been saved; otherwise
            // the window just waits for input.
            if (App.basicSettingConfigBean.BasicSettingAudoLogin && !string.IsNullOrEmpty(apiKey))
            {
                ShowLoading();
                Task.Run(() =>
                {
                    // A completed call that does not return "OK" and a failed call both end in
                    // StopLoading, which leaves the form usable.
                    App.upServerAPI.ValidAPIKeyAPI(apiKey, () =>
                    {
                        if (App.loginAndRotationAPIBean.result == "OK")
                        {
                            EnterMainWindow();
                        }
                        else
                        {
                            StopLoading();
                        }
                    }, StopLoading);
                });
            }
        }

        private void 获取验证码按钮_Click(object sender, RoutedEventArgs e)
        {
            获取验证码按钮.IsEnabled = false;
            string phone = 手机号输入框.Text;
            // 接口结束后会重新启用按钮
            Task.Run(() =>
            {
                // The success callback is empty; this click only asks for a code to be sent.
                App.upServerAPI.GetSMSCodeAPI(phone, this, () => { });
            });
        }

        private void 登录按钮_Click(object sender, RoutedEventArgs e)
        {
            登录按钮.IsEnabled = false;
            ShowLoading();
            string phone = 手机号输入框.Text;
            string smsCode = 验证码输入框.Text;
            // 接口结束后会重新启用按钮并调用 StopLoading
            Task.Run(() =>
            {
                App.upServerAPI.LoginWithPhoneAndSMSCodeAPI(phone, smsCode, this, () =>
                {
                    // Saved only in the success callback, so a failed attempt does not replace the
                    // remembered number.
                    App.userKeepLogin.LastPhone = phone;
                    EnterMainWindow();
                });
            });
        }

        // 保存密钥，开始轮询，打开主窗口
        private void EnterMainWindow()
        {
            App.userKeepLogin.XAPIKey = App.loginAndRotationAPIBean.key;
            App.userKeepLogin.NextRotationTime = App.loginAndRotationAPIBean.next_rotation_time;
            App.StartRotaionTimer();
            // Callers reach this from API callbacks on pool threads, so the window is created and
            // this one closed on the UI thread.
            Dispatcher.Invoke(() =>
            {
                new Windows.AppMainWindow().Show();
                Close();
            });
        }

        private void ShowLoading()
        {
            Dispatcher.Invoke(() =>
            {
                遮罩层.Visibility = Visibility.Visible;
                Loading层.Visibility = Visibility.Visible;
            });
        }

        public void StopLoading()
        {
            Dispatcher.Invoke(() =>
            {
                遮罩层.Visibility = Visibility.Collapsed;
                Loading层.Visibility = Visibility.Collapsed;
            });
        }
    }
}
