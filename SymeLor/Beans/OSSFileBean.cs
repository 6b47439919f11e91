/*
 * Pairs a remote file's id, name, download URL and expected MD5 with the local file's name,
 * computed MD5 and existence flag. IsLocalFileMD5Match combines the two sides: it is true only
 * when the local file is flagged as existing and its MD5 string equals md5sum.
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

        public int id
        {
            get { return field_id; }
            set { field_id = value; }
        }

        public string filename
        {
            get { return field_filename; }
            set { field_filename = value; }
        }

        public string download_url
        {
            get { return field_download_url; }
            set { field_download_url = value; }
        }

        public string md5sum
        {
            get { return field_md5sum; }
            set { field_md5sum = value; }
        }

        public string LocalFileName
        {
            get { return localFileName; }
            set
            {
                localFileName = value;
            }
        }

        public string LocalMD5Sum
        {
            get { return localMD5Sum; }
            set
            {
                localMD5Sum = value;
            }
        }

        public bool IsLocalFileExist
        {
            get { return isLocalFileExist; }
            set
            {
                isLocalFileExist = value;
            }
        }


        /// <summary>
        /// String == is ordinal and case-sensitive, so "ABC" against "abc" gives false. Existence
        /// is checked first, so a file not flagged as existing never matches.
        /// </summary>
        public bool IsLocalFileMD5Match { get => isLocalFileExist && localMD5Sum == field_md5sum; }
        /// <summary>
        /// Stored separately and plays no part in IsLocalFileMD5Match.
        /// </summary>
        public string check_sum { get => checkSum; set => checkSum = value; }
    }
}
