/*
 * Runs the window's startup: the process must be elevated first, relaunching itself through the
 * shell if it is not, and only then builds the UI. It then hands the window to the base
 * environment update check on a background thread, which reports progress back through the
 * window's dispatcher.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;
using System.Reflection;
using Newtonsoft.Json;
using SymeLor.Beans;
using System.Threading.Tasks;

namespace EvraDex
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Checked before InitializeComponent so a non-elevated instance exits without ever
            // building the window.
            MustRunAsAdmin();
            InitializeComponent();
            // Runs off the UI thread so the window can render while packages download and extract;
            // every UI change comes back through Dispatcher.Invoke.
            Task.Run(() =>
            {
                App.baseEnvManager.CheckBaseEnvUpdate(this);
            });
        }
        private void MustRunAsAdmin()
        {
            if (!IsUserAdministrator())
            {
                // The current process exits whether or not the elevated launch succeeded.
                RestartAsAdmin();
                // 关闭当前实例，因为以管理员权限重新启动了新实例
                Environment.Exit(0);
            }
        }

        private bool IsUserAdministrator()
        {
            WindowsIdentity identity = null;
            try
            {
                identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            finally
            {
                identity?.Dispose();
            }
        }

        private void RestartAsAdmin()
        {
            var psi = new ProcessStartInfo(Assembly.GetEntryAssembly().CodeBase)
            {
                UseShellExecute = true, // 需要使用操作系统打开进程
                Verb = "runas" // 用于请求提升权限
            };

            try
            {
                Process.Start(psi);
            }
            catch (Exception e)
            {
                // 用户拒绝了权限提升
                MessageBox.Show("启动失败：" + e.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
