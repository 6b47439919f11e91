/*
 * Holds one login or rotation response: a result string, the user's info, an API key and the next
 * rotation time, each in a private field behind a snake_case property. key and next_rotation_time
 * have the same types as UserKeepLoginBean's XAPIKey and NextRotationTime.
 */
namespace SymeLor.Beans
{
    public class LoginAndRotationAPIBean
    {

        /// <summary>
        /// 结果
        /// </summary>
        private string field_result;

        /// <summary>
        /// 用户对象
        /// </summary>
        private UserInfoBean field_user_info;

        /// <summary>
        /// API Key
        /// </summary>
        private string field_key;

        /// <summary>
        /// 下次轮询时间
        /// </summary>
        private double field_next_rotation_time;

        public string result { get => field_result; set => field_result = value; }
        public UserInfoBean user_info { get => field_user_info; set => field_user_info = value; }
        public string key { get => field_key; set => field_key = value; }
        public double next_rotation_time { get => field_next_rotation_time; set => field_next_rotation_time = value; }
    }
}
