/*
 * Keeps the last phone number, last API key and next rotation time in Settings.Default so they
 * outlast a restart, and each set is followed by an immediate Save. The values live only in the
 * settings store, so every instance sees the same ones.
 */
using SymeLor.Properties;
using System.Windows;

namespace SymeLor.Beans
{
    public class UserKeepLoginBean
    {

        // 上次使用的登陆手机号用于数据绑定
        public string LastPhone
        {
            get { return Settings.Default.lastPhoneNumber; }
            set
            {
                Settings.Default.lastPhoneNumber = value;
                Settings.Default.Save();
            }
        }

        // 上次登陆生成的Key
        public string XAPIKey
        {
            get { return Settings.Default.X_Api_Key; }
            set
            {
                Settings.Default.X_Api_Key = value;
                Settings.Default.Save();
            }
        }

        // 下一次轮询用户信息的时间
        public double NextRotationTime
        {
            get { return Settings.Default.nextRotationTime; }
            set
            {
                Settings.Default.nextRotationTime = value;
                Settings.Default.Save();
            }
        }
    }
}
