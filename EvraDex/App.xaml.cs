/*
 * Static state shared across the launcher: an environment manager, a server API client, the
 * fetched environment list, a temporary download folder and the path of the main program's
 * executable, both resolved against the launcher's base directory.
 */
using SymeLor;
using SymeLor.Beans;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace EvraDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static public BaseEnvManager baseEnvManager = new BaseEnvManager();
        static public UpServerAPI upServerAPI = new UpServerAPI();
        /// <summary>
        /// Has no initializer, so it is null until something assigns it.
        /// </summary>
        static public List<BaseEnvAPIBean> baseEnvAPIBeans;
        // 下载临时目录，每次下载前删除重建
        static public string tmpDownloadDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp");
        // 主程序在下一级目录，它在自己目录旁找 ..\dep 和 ..\model
        static public string mainAPPEXEPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SymeLor\SymeLor.exe");
    }
}
