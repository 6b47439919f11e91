/*
 * Holds one user's account details: username, display name, membership type and end time, phone,
 * last login IP and date, creation date and an activation flag. Each public snake_case property
 * reads and writes its field_ backing field with nothing added. The three DateTime values are
 * structs, so until assigned they read as DateTime.MinValue, while the strings stay null and
 * is_activate stays false. LoginAndRotationAPIBean carries one in user_info, and the data-context
 * beans expose App.userInfo of this type.
 */
using System;

namespace SymeLor.Beans
{
    public class UserInfoBean
    {
        /// <summary>
        /// 用户名
        /// </summary>
        private string field_username;

        /// <summary>
        /// 展示的名称
        /// </summary>
        private string field_display_name;

        /// <summary>
        /// 会员类型
        /// </summary>
        private string field_vip_type;

        /// <summary>
        /// 会员到期时间
        /// </summary>
        private DateTime field_vip_out_time;

        /// <summary>
        /// 手机号
        /// </summary>
        private string field_phone;

        /// <summary>
        /// 最后登陆IP
        /// </summary>
        private string field_last_login_ip;

        /// <summary>
        /// 最后登陆日期
        /// </summary>
        private DateTime field_last_login_date;

        /// <summary>
        /// 创建日期
        /// </summary>
        private DateTime field_create_date;

        /// <summary>
        /// 是否激活
        /// </summary>
        private bool field_is_activate;

        public string username
        {
            get { return field_username; }
            set { field_username = value; }
        }

        public string display_name
        {
            get { return field_display_name; }
            set { field_display_name = value; }
        }

        public string vip_type
        {
            get { return field_vip_type; }
            set { field_vip_type = value; }
        }

        /// <summary>
        /// Its DateTime Kind is whatever the assigned value had; nothing here converts between
        /// local time and UTC.
        /// </summary>
        public DateTime vip_out_time
        {
            get { return field_vip_out_time; }
            set { field_vip_out_time = value; }
        }

        public string phone
        {
            get { return field_phone; }
            set { field_phone = value; }
        }

        public string last_login_ip
        {
            get { return field_last_login_ip; }
            set { field_last_login_ip = value; }
        }

        public DateTime last_login_date
        {
            get { return field_last_login_date; }
            set { field_last_login_date = value; }
        }

        public DateTime create_date
        {
            get { return field_create_date; }
            set { field_create_date = value; }
        }

        /// <summary>
        /// Independent of vip_type and vip_out_time; no property here derives one from another.
        /// </summary>
        public bool is_activate
        {
            get { return field_is_activate; }
            set { field_is_activate = value; }
        }
    }
}
