/*
 * Runs the local inference server as a child process and drives it through its setup steps over
 * HTTP. The server is started on a port, polled until that port accepts connections, sent the init
 * config, then told to load the HuBERT encoder and a voice model. Four flags plus
 * LoadedVoiceModelIndex record how far that sequence has got: SwitchModel reads them to run only
 * the missing steps, and StopLocalServer resets them all. Every API call blocks the calling
 * thread, and a failed init or load shows an error box and asks the application to shut down.
 */
using SymeLor.Beans;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Windows;

namespace SymeLor
{
    public class LocalServerManager
    {
        /// <summary>
        /// The executable's file name without ".exe"; StopLocalServer kills every process with this
        /// name, not just the one it started.
        /// </summary>
        private string localServerName;
        private Process localServerProcess;
        /// <summary>
        /// One client serves all setup calls; its 120 s timeout also bounds the port wait in
        /// StartLocalServer.
        /// </summary>
        private HttpClient httpClient;

        private bool isServerStart;
        private bool isServerinit;
        private bool isServerLoadHubert;
        private bool isServerLoadModelA;
        public bool IsServerStart { get => isServerStart; set => isServerStart = value; }
        public bool IsServerinit { get => isServerinit; set => isServerinit = value; }
        public bool IsServerLoadHubert { get => isServerLoadHubert; set => isServerLoadHubert = value; }
        /// <summary>
        /// The audio worker takes jobs only while this is true.
        /// </summary>
        public bool IsServerLoadModelA { get => isServerLoadModelA; set => isServerLoadModelA = value; }
        public int LoadedVoiceModelIndex { get => loadedVoiceModelIndex; set => loadedVoiceModelIndex = value; }
        public int LocalServerPort { get => localServerPort; set => localServerPort = value; }

        private readonly bool DEBUG = false;

        /// <summary>
        /// Initial port, used if StartLocalServer runs before any restart has picked a free one.
        /// </summary>
        private int localServerPort = 6800;
        private LocalServerConfigBean localServerConfigBean = new LocalServerConfigBean();

        /// <summary>
        /// -1 means no voice model is loaded; it differs from every real index, so SwitchModel
        /// loads whichever model is requested.
        /// </summary>
        private int loadedVoiceModelIndex = -1;
        public LocalServerManager()
        {
            localServerName = Path.GetFileName(SymeLor.Beans.AppConfig.ServerExePath).Replace(".exe","");
            localServerConfigBean.FakeValue();
            httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(120); // 设置超时时间为120秒
        }
        /// <summary>
        /// With DEBUG false a fresh free port is chosen before each start; otherwise the previous
        /// port is reused.
        /// </summary>
        public void ReStartLocalServer(Window window)
        {
            this.StopLocalServer();
            if (!DEBUG)
            {
                LocalServerPort = GetARandomPort();
            }
            this.StartLocalServer(window);
        }
        public void StopLocalServer()
        {
            if (localServerProcess != null)
            {
                try
                {
                    // Errors, such as the process having already exited, are ignored.
                    localServerProcess.Kill();
                    localServerProcess = null;
                }
                catch
                {
                }
            }
            // Also removes any server process with the same name that this instance holds no
            // handle to.
            Process[] FServers = Process.GetProcessesByName(localServerName);
            foreach (Process process in FServers)
            {
                try
                {
                    process.Kill();
                }
                catch
                {
                }
            }
            // A new server process starts empty, so it must be initialised and load the encoder
            // and voice model again.
            IsServerStart = false;
            IsServerinit = false;
            IsServerLoadHubert = false;
            IsServerLoadModelA = false;
            LoadedVoiceModelIndex = -1;
        }
        public void StartLocalServer(Window window)
        {
            string portString = LocalServerPort.ToString();
            // The port is the server's only command-line argument.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(SymeLor.Beans.AppConfig.ServerExePath, portString);
            if (!DEBUG)
            {
                processStartInfo.CreateNoWindow = true;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            // The init request waits until the new process accepts connections on its port, or
            // until the client's timeout or the process's exit. Any failure there ends the app.
            localServerProcess = Process.Start(processStartInfo);
            IsServerStart = true;
            Stopwatch portWatch = Stopwatch.StartNew();
            while (portWatch.Elapsed < httpClient.Timeout && !localServerProcess.HasExited)
            {
                try
                {
                    // A successful TCP connect to the configured host on this port means the
                    // server is listening; a refusal is retried after 100 ms.
                    using (new TcpClient(new Uri(SymeLor.Beans.AppConfig.LocalServerHOST).Host, LocalServerPort))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            ApiInitLocalServer(window);
        }

        public int GetARandomPort()
        {
            // Binding to port 0 lets the OS pick a free loopback port; the listener is stopped
            // again so the server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void ApiInitLocalServer(Window window)
        {
            string jsonData = JsonConvert.SerializeObject(localServerConfigBean);


            // 发送POST请求
            httpClient.DefaultRequestHeaders.Accept.Clear();
            // Cleared before adding so repeated calls do not stack headers on the shared client;
            // the setting applies to every later request on it.
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            bool bHadError;
            try
            {
                var response = httpClient.PostAsync(SymeLor.Beans.AppConfig.LocalServerHOST + ":" + LocalServerPort + SymeLor.Beans.AppConfig.LocalServerAPIInit_config, new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                bHadError = !response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                bHadError = true;
            }
            if (bHadError == false)
            {
                IsServerinit = true;
                return;
            }
            System.Windows.Forms.MessageBox.Show("程序初始化失败!", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            // Shutdown is marshalled to the window's UI thread, so this can be reached from other
            // threads; the method then returns with its flag still false.
            window.Dispatcher.Invoke(() =>
            {
                App.Current.Shutdown();
            });
        }

        /// <summary>
        /// Posts the encoder file name and checksum as a JSON object; success sets
        /// IsServerLoadHubert, and failure takes the same error-and-shutdown path as init.
        /// </summary>
        public void ApiLoadHubert(Window window, string SHuBERTONNXFileName, string checkSum)
        {
            // 准备要发送的数据
            var data = new Dictionary<string, string>
            {
                {"SHuBERTONNXFileName", SHuBERTONNXFileName},
                {"checkSum", checkSum }
            };
            var jsonData = JsonConvert.SerializeObject(data);


            // 发送POST请求
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            bool bHadError;
            try
            {
                var response = httpClient.PostAsync(SymeLor.Beans.AppConfig.LocalServerHOST + ":" + LocalServerPort + SymeLor.Beans.AppConfig.LocalServerAPILoad_hubert, new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                bHadError = !response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                bHadError = true;
            }
            if (bHadError == false)
            {
                IsServerLoadHubert = true;
                return;
            }
            System.Windows.Forms.MessageBox.Show("载入编码器失败!", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            window.Dispatcher.Invoke(() =>
            {
                App.Current.Shutdown();
            });
        }

        /// <summary>
        /// Same request shape as ApiLoadHubert, with its own key and path; success sets
        /// IsServerLoadModelA.
        /// </summary>
        public void ApiLoadModelA(Window window, string SMODELAONNXFileName, string checkSum)
        {
            // 准备要发送的数据
            var data = new Dictionary<string, string>
            {
                {"SMODELAONNXFileName", SMODELAONNXFileName},
                {"checkSum", checkSum }
            };
            var jsonData = JsonConvert.SerializeObject(data);


            // 发送POST请求
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            bool bHadError;
            try
            {
                var response = httpClient.PostAsync(SymeLor.Beans.AppConfig.LocalServerHOST + ":" + LocalServerPort + SymeLor.Beans.AppConfig.LocalServerAPILoad_model_a, new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                bHadError = !response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                bHadError = true;
            }
            if (bHadError == false)
            {
                IsServerLoadModelA = true;
                return;
            }
            System.Windows.Forms.MessageBox.Show("载入解码器失败!", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            window.Dispatcher.Invoke(() =>
            {
                App.Current.Shutdown();
            });
        }

        /// <summary>
        /// Runs only the missing setup steps in order, then invokes action on the calling thread.
        /// The encoder is the first file of the HuBERT entry, and the voice model is the first file
        /// of the chosen list entry.
        /// </summary>
        public void SwitchModel(Window window, int modelIndex, Action action)
        {
            if (!IsServerStart)
            {
                StartLocalServer(window);
            }
            if (!IsServerinit)
            {
                ApiInitLocalServer(window);
            }
            if (!IsServerLoadHubert)
            {
                var fileBean = App.modelManager.HubertModel.oss_files[0];
                ApiLoadHubert(window, fileBean.LocalFileName, fileBean.check_sum);
            }
            // Reloads only when the index changes; the index and flag are recorded once the call
            // returns.
            if (modelIndex != loadedVoiceModelIndex)
            {
                var fileBean = App.modelManager.VoiceModelList[modelIndex].oss_files[0];
                ApiLoadModelA(window, fileBean.LocalFileName, fileBean.check_sum);
                LoadedVoiceModelIndex = modelIndex;
                IsServerLoadModelA = true;
            }
            action();
        }
    }
}
