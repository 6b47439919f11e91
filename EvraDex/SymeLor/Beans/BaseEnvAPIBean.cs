/*
 * Describes one base environment package used by BaseEnvManager: version is compared with the text
 * of info_file, oss_file gives the archive to download and verify, and extract_dir receives its
 * contents, emptied first when delete_extract_dir is true.
 */
namespace SymeLor.Beans
{
    public class BaseEnvAPIBean
    {
        private int field_id;

        private string field_name;

        private string field_version;

        private string field_update_time;

        private OSSFileBean field_oss_file;

        private string field_extract_dir;

        private bool field_delete_extract_dir;

        private string field_info_file;
        public int id { get => field_id; set => field_id = value; }

        public string name { get => field_name; set => field_name = value; }

        public string version { get => field_version; set => field_version = value; }

        public string update_time { get => field_update_time; set => field_update_time = value; }

        public string extract_dir { get => field_extract_dir; set => field_extract_dir = value; }

        public bool delete_extract_dir { get => field_delete_extract_dir; set => field_delete_extract_dir = value; }

        public string info_file { get => field_info_file; set => field_info_file = value; }

        /// <summary>
        /// Must be non-null for any package that needs updating, since BaseEnvManager reads its
        /// filename, download URL and md5sum directly.
        /// </summary>
        public OSSFileBean oss_file { get => field_oss_file; set => field_oss_file = value; }
    }
}
