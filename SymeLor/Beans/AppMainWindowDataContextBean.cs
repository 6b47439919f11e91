/*
 * Gives the main window one object holding the App's current user info, device manager and audio
 * processor config. The three references are copied from App's static members when an instance is
 * created, so later reassignment of those App members is not seen here. The setters replace only
 * this bean's reference, not App's.
 */
using System.Windows;

namespace SymeLor.Beans
{
    class AppMainWindowDataContextBean
    {

        // 登陆用户信息
        private UserInfoBean userInfo = App.userInfo;

        // DeviceManager 的单例对象
        private DeviceManager deviceManager = App.deviceManager;

        // audioProcesserConfigBean
        private AudioProcesserConfigBean audioProcesserConfigBean = App.audioProcesserConfigBean;



        public UserInfoBean UserInfo
        {
            get { return userInfo; }
            set
            {
                userInfo = value;
            }
        }

        public DeviceManager DeviceManager
        {
            get { return deviceManager; }
            set
            {
                deviceManager = value;
            }
        }

        public AudioProcesserConfigBean AudioProcesserConfigBean
        {
            get { return audioProcesserConfigBean; }
            set
            {
                audioProcesserConfigBean = value;
            }
        }
    }
}
