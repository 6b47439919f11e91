/*
 * Describes one downloadable archive: its filename inside the download folder, its download URL
 * and its expected MD5 as lowercase hex. It also has fields that record whether a local copy
 * exists and what that copy's hash is.
 */
namespace SymeLor.Beans
{
    public class OSSFileBean
    {
        private int field_id;

        private string field_filename;

        private string field_download_url;

        private string field_md5sum;

        private string localFileName;

        private string localMD5Sum;

        private bool isLocalFileExist;

        private string checkSum;


        public int id { get => field_id; set => field_id = value; }

        public string filename { get => field_filename; set => field_filename = value; }

        public string download_url { get => field_download_url; set => field_download_url = value; }

        public string md5sum { get => field_md5sum; set => field_md5sum = value; }


        public string LocalFileName { get => localFileName; set => localFileName = value; }

        public string LocalMD5Sum { get => localMD5Sum; set => localMD5Sum = value; }

        public bool IsLocalFileExist { get => isLocalFileExist; set => isLocalFileExist = value; }

        /// <summary>
        /// True only when a local file was recorded as present and its stored hash equals md5sum
        /// exactly; the comparison is case-sensitive.
        /// </summary>
        public bool IsLocalFileMD5Match => isLocalFileExist && localMD5Sum == field_md5sum;


        public string check_sum { get => checkSum; set => checkSum = value; }
    }
}
