/*
 * Describes one voice model: its naming, order, pitch, version and update time, its downloadable
 * files and icon, and flags for local file state, current use and download progress. Every
 * property is a plain get/set over a private field with no checks or derived values, so the flags
 * and StatusENU hold only what was last assigned.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.Beans
{
    public class ModelBean
    {
        private string name;

        private string displayName;

        private int orderNum;

        private float pitchShift;

        private string version;

        /// <summary>
        /// A DateTime struct, so an unset update time reads as DateTime.MinValue rather than null.
        /// </summary>
        private DateTime updateTime;

        private List<OSSFileBean> ossFiles;

        private OSSFileBean iconFile;

        private bool isAllFileRight;

        private bool isNowUsing;

        private string statusENU;

        private bool isDownloading;


        public string Version
        {
            get { return version; }
            set
            {
                version = value;
            }
        }

        public DateTime update_time
        {
            get { return updateTime; }
            set
            {
                updateTime = value;
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
            }
        }

        public string display_name
        {
            get { return displayName; }
            set
            {
                displayName = value;
            }
        }

        public int order_num
        {
            get { return orderNum; }
            set
            {
                orderNum = value;
            }
        }

        /// <summary>
        /// Null until assigned; the setter stores the given list reference, so the caller's list is
        /// the one held.
        /// </summary>
        public List<OSSFileBean> oss_files { get => ossFiles; set => ossFiles = value; }
        public bool IsAllFileRight { get => isAllFileRight; set => isAllFileRight = value; }
        public bool IsNowUsing { get => isNowUsing; set => isNowUsing = value; }
        public string StatusENU { get => statusENU; set => statusENU = value; }

        /// <summary>
        /// Each of the three status constants is a string equal to its own name. C# string ==
        /// compares by value, so a StatusENU assigned from elsewhere still matches when its text is
        /// the same.
        /// </summary>
        public static readonly string STATUS_ENU_NOT_DOWNLOAD = "STATUS_ENU_NOT_DOWNLOAD";
        public static readonly string STATUS_ENU_DOWNLOAD_FINE_AND_NO_UPDATE = "STATUS_ENU_DOWNLOAD_FINE_AND_NO_UPDATE";
        public static readonly string STATUS_ENU_DOWNLOAD_FINE_NEED_UPDATE = "STATUS_ENU_DOWNLOAD_FINE_NEED_UPDATE";

        public bool IsDownloading { get => isDownloading; set => isDownloading = value; }
        public OSSFileBean icon_file { get => iconFile; set => iconFile = value; }

        /// <summary>
        /// 手动设置的变调
        /// </summary>
        public float pitch_shift { get => pitchShift; set => pitchShift = value; }
    }
}
