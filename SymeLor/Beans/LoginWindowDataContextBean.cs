/*
 * Gives the login window App's user info and advertise map. The references are read once from App
 * at construction, so later reassignment of App.userInfo or App.AdvertiseMap is not seen here, and
 * the setters replace only this bean's references.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SymeLor.Beans
{
    class LoginWindowDataContextBean
    {

        // 登陆用户信息
        private UserInfoBean userInfo = App.userInfo;

        private Dictionary<String, List<AdvertiseBean>> advertiseMap = App.AdvertiseMap;

        public UserInfoBean UserInfo
        {
            get { return userInfo; }
            set
            {
                userInfo = value;
            }
        }

        public Dictionary<string, List<AdvertiseBean>> AdvertiseMap
        {
            get
            {
                return advertiseMap;
            }

            set
            {
                advertiseMap = value;
            }
        }
    }
}
