/*
 * Describes one advertisement: where it is shown, its name and order, its text or file content, an
 * optional link and an optional display time. Each public snake_case property reads and writes a
 * private field_ backing field with no checks or conversion, so the bean carries exactly what it
 * was given. Unassigned strings and oss_file stay null, numbers stay 0 and flags stay false, so a
 * fresh instance is inactive, with no link or timed display enabled.
 */
namespace SymeLor.Beans
{
    public class AdvertiseBean
    {
        /// <summary>
        /// 广告ID
        /// </summary>
        private int field_id;

        /// <summary>
        /// 广告显示的地点
        /// </summary>
        private string field_show_place;

        /// <summary>
        /// 广告名称
        /// </summary>
        private string field_name;

        /// <summary>
        /// 是否启用该广告
        /// </summary>
        private bool field_is_activate;

        /// <summary>
        /// 排序号
        /// </summary>
        private int field_order_number;

        /// <summary>
        /// 广告内容类型（文字、视屏等）
        /// </summary>
        private string field_content_type;

        /// <summary>
        /// 文字类型的广告内容
        /// </summary>
        private string field_text_content;

        /// <summary>
        /// 跳转链接
        /// </summary>
        private string field_jump_url;

        /// <summary>
        /// 是否开启跳转
        /// </summary>
        private bool field_activate_jump_url;

        /// <summary>
        /// 广告展示时间（毫秒）
        /// </summary>
        private int field_show_time_ms;

        /// <summary>
        /// 是否开启广告展示时间
        /// </summary>
        private bool field_activate_show_time;

        /// <summary>
        /// OSS文件
        /// </summary>
        private OSSFileBean field_oss_file;



        public int id
        {
            get { return field_id; }
            set { field_id = value; }
        }

        public string show_place
        {
            get { return field_show_place; }
            set { field_show_place = value; }
        }

        public string name
        {
            get { return field_name; }
            set { field_name = value; }
        }

        public bool is_activate
        {
            get { return field_is_activate; }
            set { field_is_activate = value; }
        }

        /// <summary>
        /// Plain int with no uniqueness or range rule; two adverts may share a number, and this
        /// class does not sort or compare by it.
        /// </summary>
        public int order_number
        {
            get { return field_order_number; }
            set { field_order_number = value; }
        }

        public string content_type
        {
            get { return field_content_type; }
            set { field_content_type = value; }
        }

        public string text_content
        {
            get { return field_text_content; }
            set { field_text_content = value; }
        }

        public string jump_url
        {
            get { return field_jump_url; }
            set { field_jump_url = value; }
        }

        /// <summary>
        /// Stored separately from jump_url; setting one does not change the other, so a link can be
        /// present while this flag is false.
        /// </summary>
        public bool activate_jump_url
        {
            get { return field_activate_jump_url; }
            set { field_activate_jump_url = value; }
        }

        /// <summary>
        /// Milliseconds, per the field's note; any int is accepted, including 0 or negative values,
        /// and it is independent of activate_show_time.
        /// </summary>
        public int show_time_ms
        {
            get { return field_show_time_ms; }
            set { field_show_time_ms = value; }
        }

        public bool activate_show_time
        {
            get { return field_activate_show_time; }
            set { field_activate_show_time = value; }
        }

        public OSSFileBean oss_file
        {
            get { return field_oss_file; }
            set { field_oss_file = value; }
        }
    }
}
