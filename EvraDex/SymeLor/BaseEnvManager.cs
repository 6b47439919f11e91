/*
 * Brings each base environment package listed in App.baseEnvAPIBeans up to date, then launches the
 * main program and shuts this one down. CheckBaseEnvUpdate hands a callback to
 * App.upServerAPI.UpdateBaseEnvAPI. Inside it, each package's version is compared with the text of
 * its local info file, and a mismatch or a missing file triggers a fresh download into
 * App.tmpDownloadDir, an MD5 check, and zip extraction into the package's extract directory. Any
 * failed path or checksum check shows an error and shuts the application down instead of
 * continuing.
 */
using SymeLor.Beans;
using EvraDex;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows;
using System.Windows.Forms;

namespace SymeLor
{
    public class BaseEnvManager
    {
        private bool hasUpdate = false;

        /// <summary>
        /// Resolves both paths to absolute form and checks that path starts with baseDir plus a
        /// trailing separator, compared case-insensitively. The separator stops a sibling such as
        /// tmp2 from passing as inside tmp, and resolving first makes tmp\..\x.zip count as
        /// outside. An empty or null baseDir means the current directory.
        /// </summary>
        private static bool IsPathInsideDir(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        public void CheckBaseEnvUpdate(EvraDex.MainWindow window)
        {
            // The callback walks the packages in list order and returns early on any failed check,
            // which skips the launch at the end.
            App.upServerAPI.UpdateBaseEnvAPI(window, async () =>
            {
                for (int i = 0; i < App.baseEnvAPIBeans.Count; i++)
                {
                    BaseEnvAPIBean baseEnvItem = App.baseEnvAPIBeans[i];
                    string name = baseEnvItem.name;
                    string version = baseEnvItem.version;
                    string infoFile = baseEnvItem.info_file;
                    // 更新全局文件下载进度
                    window.Dispatcher.Invoke(() =>
                    {
                        // The overall bar shows the packages finished before this one: for item
                        // i=2 of 5 the bar is 40 while the text reads (3/5).
                        window.总任务进度条.Value = (double)i / App.baseEnvAPIBeans.Count * 100;
                        window.总任务文本.Text = $"({i + 1}/{App.baseEnvAPIBeans.Count}) 更新{name}";
                        window.子任务进度条.Value = 0;
                        window.子任务文本.Text = "";
                    });
                    // 检查版本是否需要更新
                    bool needUpdate = false;
                    // This is an exact string comparison with the file's whole text, so any extra
                    // whitespace or newline in the info file also counts as a different version.
                    if (File.Exists(infoFile))
                    {
                        var localVersion = File.ReadAllText(infoFile);
                        if (version != localVersion)
                        {
                            hasUpdate = true;
                            needUpdate = true;
                        }
                    }
                    else
                    {
                        needUpdate = true;
                    }
                    // 更新文件
                    if (needUpdate)
                    {
                        window.Dispatcher.Invoke(() => window.子任务文本.Text = $"(1/2) 下载文件");
                        // 下载
                        if (Directory.Exists(App.tmpDownloadDir))
                        {
                            Directory.Delete(App.tmpDownloadDir, true);
                        }
                        Directory.CreateDirectory(App.tmpDownloadDir);
                        var ossFile = baseEnvItem.oss_file;
                        var downloadUrl = ossFile.download_url;
                        var downloadFileName = Path.Combine(App.tmpDownloadDir, ossFile.filename);
                        // The server-supplied filename is joined to the temp folder, so a name
                        // containing .. or an absolute path could resolve elsewhere; such a name
                        // stops the whole update.
                        if (!IsPathInsideDir(App.tmpDownloadDir, downloadFileName))
                        {
                            System.Windows.Forms.MessageBox.Show($"获取更新文件校验失败!\n文件: {ossFile.filename}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            window.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
                            return;
                        }
                        WebClient webClient = new WebClient();
                        int lastProgress = 0;
                        // Download percent is pushed to the UI only when it rises, which keeps
                        // repeated equal values from flooding the dispatcher.
                        webClient.DownloadProgressChanged += (s, e) =>
                        {
                            int progress = e.ProgressPercentage;
                            if (progress > lastProgress)
                            {
                                lastProgress = progress;
                                window.Dispatcher.Invoke(() => window.子任务进度条.Value = progress);
                            }
                        };
                        await webClient.DownloadFileTaskAsync(new Uri(downloadUrl), downloadFileName);
                        webClient.Dispose();
                        var downloadFileMd5 = Utils.GetFileMD5(downloadFileName);
                        var ossFileMD5 = ossFile.md5sum;
                        // Utils.GetFileMD5 yields lowercase hex, so md5sum must be in that form to
                        // match.
                        if (downloadFileMd5 != ossFileMD5)
                        {
                            System.Windows.Forms.MessageBox.Show($"获取更新文件校验失败!\n文件: {ossFile.filename}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            window.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
                            return;
                        }
                        // 解压文件
                        var extractDir = baseEnvItem.extract_dir;
                        // When delete_extract_dir is false, the archive is unpacked over the
                        // existing folder, and ExtractToFile overwrites any files it replaces.
                        if (baseEnvItem.delete_extract_dir &&  Directory.Exists(extractDir))
                        {
                            Directory.Delete(extractDir, true);
                        }
                        window.Dispatcher.Invoke(() =>
                        {
                            window.子任务文本.Text = $"(2/2) 解压文件";
                            window.子任务进度条.Value = 0;
                        });
                        using (ZipArchive archive = ZipFile.OpenRead(downloadFileName))
                        {
                            // The sum of uncompressed entry sizes is the denominator for the
                            // extraction bar.
                            long totalSize = 0;
                            foreach (var entry in archive.Entries)
                            {
                                totalSize += entry.Length; // 获取文件总字节数
                            }
                            long extractedSize = 0;
                            int progress = 0;
                            lastProgress = 0;
                            foreach (var entry in archive.Entries)
                            {
                                string outputPath = Path.Combine(extractDir, entry.FullName);
                                // Entries whose names climb out of extractDir stop the update
                                // before that entry is written.
                                if (!IsPathInsideDir(extractDir, outputPath))
                                {
                                    System.Windows.Forms.MessageBox.Show($"解压文件失败!\n文件: {entry.FullName}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    window.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
                                    return;
                                }
                                // 创建目录
                                if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                                {
                                    Directory.CreateDirectory(outputPath);
                                }
                                else
                                {
                                    // 创建父级文件夹
                                    Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
                                    // 解压文件
                                    entry.ExtractToFile(outputPath, true);
                                    // 更新进度
                                    extractedSize += entry.Length;
                                    // For example, after 30 of 120 bytes the bar moves to 25;
                                    // lastProgress was reset above, so the sub bar restarts from
                                    // zero after the download.
                                    progress = (int)((double)extractedSize / totalSize * 100);
                                    if (progress > lastProgress)
                                    {
                                        lastProgress = progress;
                                        window.Dispatcher.Invoke(() => window.子任务进度条.Value = progress);
                                    }
                                }
                            }
                        }
                    }
                }
                //设置最终进度100%
                window.Dispatcher.Invoke(() =>
                {
                    window.总任务进度条.Value = 100;
                    window.总任务文本.Text = $"({App.baseEnvAPIBeans.Count}/{App.baseEnvAPIBeans.Count}) 更新完毕";
                });
                // 启动主程序
                Process.Start(App.mainAPPEXEPath);
                window.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
            });
        }
    }
}
