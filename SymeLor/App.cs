/*
 * The App class keeps process-wide shared state in static fields (user and login data,
 * configuration beans, device and audio managers, the local server manager and the upstream API
 * client). At startup it records the version, prepares advertisement lists, enforces a single
 * running copy, stops the local server, optionally raises process priority, links the audio
 * processer to the device manager and opens the login window. StartRotaionTimer starts a recurring
 * timer whose tick validates the API key, then either stores the rotated key or shuts the
 * application down. On exit, the first copy stops the timer, the local server and any running
 * pipeline.
 */
using SymeLor.Beans;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Ink;

namespace SymeLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// These shared instances are created when the App type is initialized, before App_Startup
        /// runs, and every window reaches them through App.
        /// </summary>
        static public UserInfoBean userInfo = new UserInfoBean();
        static public UserKeepLoginBean userKeepLogin = new UserKeepLoginBean();
        static public LoginAndRotationAPIBean loginAndRotationAPIBean = new LoginAndRotationAPIBean();
        static public ModelManager modelManager = new ModelManager();
        /// <summary>
        /// This is not assigned in this class; the rotation tick sends its UI work through this
        /// window's Dispatcher.
        /// </summary>
        static public Windows.AppMainWindow appMainWindow;
        static public AudioProcesserConfigBean audioProcesserConfigBean = new AudioProcesserConfigBean();
        static public BasicSettingConfigBean basicSettingConfigBean = new BasicSettingConfigBean();
        static public AdvanceSettingConfigBean advanceSettingConfigBean = new AdvanceSettingConfigBean();
        static public DeviceManager deviceManager = new DeviceManager();
        static public App self;
        static public AudioProcesser audioProcesser = new AudioProcesser();
        static public LocalServerManager localServerManager = new LocalServerManager();
        static public UpServerAPI upServerAPI = new UpServerAPI();
        /// <summary>
        /// Only one rotation timer is kept: StartRotaionTimer stops and replaces any existing one.
        /// </summary>
        static private System.Timers.Timer userAPIKeyRotationTimer;
        static public bool NoVoiceChange=false;
        static public string versionString;

        /// <summary>
        /// The keys are UpServerAPI placement constants, and each maps to the advertisements for
        /// that placement.
        /// </summary>
        static private Dictionary<string, List<AdvertiseBean>> advertiseMap;
        static public Dictionary<string, List<AdvertiseBean>> AdvertiseMap
        {
            get
            {
                return advertiseMap;
            }
            set
            {
                advertiseMap = value;
            }
        }


        private void App_Startup(object sender, StartupEventArgs e)
        {
            self = this;
            System.Version versionInfo = App.ResourceAssembly.GetName().Version;
            versionString = versionInfo.Major.ToString() + "." + versionInfo.Minor.ToString();
            // Each of the three placements starts with an empty list, so lookups for those keys
            // find a list before any advertisement has loaded.
            AdvertiseMap = new Dictionary<string, List<AdvertiseBean>>()
            {
                {
                    UpServerAPI.ENU_ADV_SHOW_PLACE_LOGIN_WINDOW,
                    new List<AdvertiseBean>()
                },
                 {
                    UpServerAPI.ENU_ADV_SHOW_PLACE_MAIN_WINDOW_LEFT_TEXT,
                    new List<AdvertiseBean>()
                },
                 {
                    UpServerAPI.ENU_ADV_SHOW_PLACE_MAIN_WINDOW_TOP_IMAGE,
                    new List<AdvertiseBean>()
                }
            };
            // Shutdown inside SingleInstanceDetect does not end this method, so the instanceGet
            // check below is what stops further startup.
            SingleInstanceDetect();//单实例检测
            // A second copy only shuts down: the local server belongs to the running copy.
            if (!instanceGet)
            {
                return;
            }
            localServerManager.StopLocalServer();//关闭模型推理后端
            // 启动时提高进程优先级，保证实时音频
            if (basicSettingConfigBean.BasicSettingAutoConfigPriWhenStart)
            {
                // This runs only when the basic setting asks for it.
                System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
            }
            // The device manager is given the same audio processer that App exposes statically.
            deviceManager.AudioProcesser = audioProcesser;
            LoginWindow loginWindow = new LoginWindow();
            loginWindow.Show();
        }

        private System.Threading.Mutex singleInstanceMutex;
        private bool instanceGet=false;

        private void SingleInstanceDetect()
        {
            // The named mutex is created already owned; instanceGet is false when another process
            // holds "SymeLor". It is kept in a field so it stays referenced while this copy runs.
            singleInstanceMutex = new System.Threading.Mutex(true, "SymeLor",out instanceGet);
            if(!instanceGet)
            {
                System.Windows.Forms.MessageBox.Show("程序已经在运行!", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// This runs on every exit, including the shutdown of a second copy.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // A second copy leaves the running copy's local server alone.
            if (!instanceGet)
            {
                return;
            }
            // Stopping the timer first keeps a late tick from running validation while the
            // application is closing.
            if (userAPIKeyRotationTimer != null)
            {
                userAPIKeyRotationTimer.Stop();
                userAPIKeyRotationTimer = null;
            }
            //尝试结束后端
            localServerManager.StopLocalServer();

            //结束pipeline
            if(deviceManager.BStart)
            {
                // The pipeline is stopped only when the device manager reports that it is running.
                deviceManager.StopPipeline();
            }
        }

        /// <summary>
        /// The interval is fixed when the timer is created: NextRotationTime 5 gives 5 × 60 × 1000
        /// = 300000 ms. A key rotated inside the tick does not change the interval until this
        /// method is called again.
        /// </summary>
        static public void StartRotaionTimer()
        {
            if (userAPIKeyRotationTimer != null)
            {
                userAPIKeyRotationTimer.Stop();
                userAPIKeyRotationTimer = null;
            }
            userAPIKeyRotationTimer = new System.Timers.Timer(userKeepLogin.NextRotationTime * 60 * 1000);//分钟转毫秒
            // Elapsed fires on a thread-pool thread, which is why the tick reaches the window only
            // through its Dispatcher.
            userAPIKeyRotationTimer.Elapsed += StartRotaionTimer_Tick;
            userAPIKeyRotationTimer.Start();
            
        }
        /// <summary>
        /// The first callback handles a completed validation, reading its outcome from the shared
        /// loginAndRotationAPIBean. The second callback handles a failed request.
        /// </summary>
        static private void StartRotaionTimer_Tick(object sender, EventArgs e)
        {
            App.upServerAPI.ValidAPIKeyAPI(App.userKeepLogin.XAPIKey, () =>
            {
                //获得了密钥验证结果
                bool invalidFlags = false;
                // invalidFlags becomes true only for result "OK". Any other result leaves it
                // false, and the tick then does nothing.
                if (App.loginAndRotationAPIBean.result == "OK")
                {
                    invalidFlags = true;
                }

                if (invalidFlags)
                {
                    //仍然是合法状态
                    //VIP状态检查
                    if (App.userInfo.vip_type == "VIP")
                    {
                        //仍然是VIP状态，更新用户数据，刷新主窗口信息
                        userKeepLogin.XAPIKey = loginAndRotationAPIBean.key;
                        // The new rotation time is stored for the next StartRotaionTimer call; the
                        // current timer keeps its interval.
                        userKeepLogin.NextRotationTime = loginAndRotationAPIBean.next_rotation_time;
                        // InvokeAsync queues the refresh without blocking the timer thread.
                        App.appMainWindow.Dispatcher.InvokeAsync(()=>
                        {
                            App.appMainWindow.UpdateUserInfoUI();
                        });
                    }
                    else
                    {
                        //不再是VIP了！退出程序
                        System.Windows.Forms.MessageBox.Show("当前用户VIP已过期！程序即将退出，请联系客服", "通知", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        // Shutdown must run on the UI thread, so it is called through Invoke after
                        // the user closes the message box.
                        App.appMainWindow.Dispatcher.Invoke(() =>
                        {
                            Application.Current.Shutdown();
                        });
                    }
                }
            }, () =>
            {
                //弹窗告知用户后关闭软件
                System.Windows.Forms.MessageBox.Show("用户登录状态检查失败！", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // A failed validation request also ends the application, the same way an expired
                // VIP does.
                App.appMainWindow.Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            });
        }
    }
}
