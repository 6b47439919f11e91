/*
 * Main window of a voice-changing audio app: it builds the voice model picker, the advertising
 * panels, the settings dialogs, the start/stop switch and the live meters, reading and writing
 * shared state held on App (deviceManager, modelManager, localServerManager, audioProcesser and
 * the config beans). The constructor registers the window on App, sets up a tray icon, then starts
 * the local server and a model scan on background tasks; the scan callback inserts an
 * original-voice entry at index 0, selects it and rebuilds the picker. SelectAudioIndex links the
 * picker to StartVoice, which refuses to start while it is -1 and skips model switching for index
 * 0. Each settings dialog is modal, covered by ShowLoading, and its Closed handler copies values
 * back only when Confirme is set. The public Update* methods queue work on a thread-pool task and
 * marshal it through Dispatcher.Invoke, so they may be called from any thread.
 */
using SymeLor.Beans;
using NAudio.Dsp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SymeLor.Windows
{
    public partial class AppMainWindow : System.Windows.Window
    {
        /// <summary>
        /// Index into App.modelManager.VoiceModelList; -1 means nothing is selected and makes
        /// StartVoice uncheck the start toggle, and 0 is the original-voice entry inserted after
        /// the scan.
        /// </summary>
        private int SelectAudioIndex = -1;

        private System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Whether the pipeline was running when the ASIO dialog opened, so
        /// ASIO_Setting_Window_Close knows to start it again.
        /// </summary>
        private bool lastStartFlag;

        /// <summary>
        /// Ring buffer of the last 50 volume levels, pre-filled with zeros, so the average ramps up
        /// over the first 50 updates: a first reading of 100 averages to 100 / 50 = 2.
        /// </summary>
        private List<float> lastDbList = new List<float>(new float[50]);
        /// <summary>
        /// Next slot of lastDbList to overwrite; wraps back to 0 after the last slot.
        /// </summary>
        private int lastDbListIndex = 0;

        /// <summary>
        /// Used as the start offset passed to GetRange in UpdateTopAdvertiseUI.
        /// </summary>
        private int topAdvertisePageIndex = 0;  // 当前顶部广告所在的图片index

        // 无窗口模式主窗口构造器
        public AppMainWindow()
        {
            // Publishes this instance on App before anything else runs, so the background tasks
            // started below can reach the window through App.
            App.appMainWindow = this;
            InitializeComponent();
            // Bindings in the window read from this bean; the device text bindings are refreshed
            // by hand in ASIO_Setting_Window_Close.
            DataContext = new AppMainWindowDataContextBean();

            _notifyIcon = new System.Windows.Forms.NotifyIcon();
            // Manifest resource names are the default namespace plus the folder path joined by
            // dots, so this string must track the icon file's location in the project.
            Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SymeLor.Resources.Icon.APP图标.app_64_notif.ico");
            _notifyIcon.Icon = new System.Drawing.Icon(manifestResourceStream);
            _notifyIcon.Visible = true;
            // Clicking the tray icon is the way back after Window_StateChanged has hidden the
            // window.
            _notifyIcon.Click += NotifyIcon_Click;
            // Minimizing hides the window, so it drops out of the taskbar and lives only in the
            // tray.
            StateChanged += Window_StateChanged;

            // Both calls run on the UI thread here; Dispatcher.Invoke on the owning thread runs
            // the delegate directly.
            UpdateUserInfoUI();         // 更新用户信息UI
            // Reads App.AdvertiseMap synchronously, so the map must already be filled when the
            // window is built.
            UpdateAllAdvertiseUI();     // 更新广告信息UI

            // Slider values are restored from config only once the window has loaded.
            this.Loaded += Window_Loaded;
            窗口标题名称.Text = Title + " " + App.versionString;

            // Visibility of the debug labels is decided once here; Advance_Setting_Window_Close
            // changes bEnableDebug but not these elements, while UpdateChunkUseTimeText re-checks
            // the flag on every call.
            if (App.advanceSettingConfigBean.bEnableDebug)
            {
                Buffer耗时信息.Visibility = Visibility.Visible;
                延迟信息.Visibility = Visibility.Visible;
            }
            else
            {
                Buffer耗时信息.Visibility = Visibility.Collapsed;
                延迟信息.Visibility = Visibility.Collapsed;
            }

            // 开始启动内部服务器, 启动成功后开始扫描并下载模型
            Task.Run(() =>
            {
                // 开启本地服务
                App.localServerManager.ReStartLocalServer(this);
            });

            // The picker stays empty until the scan callback rebuilds it.
            Select_Audio_Panel.Children.Clear();
            // UpdateSelectAudioPanel marshals through the Dispatcher, so the scan callback may
            // call it whatever thread runs the callback.
            Task.Run(() =>
            {
                // 用户登录后开始更新模型列表
                App.modelManager.ScanAllModel(this, () =>
                {
                    // Without HuberModelReady nothing is inserted or selected, the picker stays
                    // empty and SelectAudioIndex stays -1, so starting is refused.
                    if (App.modelManager.HuberModelReady)
                    {
                        // Pseudo model for the unprocessed voice; its status makes it clickable
                        // and, lacking icon_file, it gets the bundled avatar.
                        ModelBean modelBean = new ModelBean()
                        {
                            display_name = "原声",
                            StatusENU = ModelBean.STATUS_ENU_DOWNLOAD_FINE_AND_NO_UPDATE
                        };
                        // Inserting at 0 shifts every scanned model up by one, so SelectAudioIndex
                        // values passed to SwitchModel count this entry.
                        App.modelManager.VoiceModelList.Insert(0, modelBean);
                        this.SelectAudioIndex = 0;
                        // Index 0 is selected, so StartVoice will skip SwitchModel.
                        App.NoVoiceChange = true;

                        UpdateSelectAudioPanel();
                    }
                });

            });
        }

        #region 自定义小窗口
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            Show();
            this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Only minimizing hides; restoring happens through NotifyIcon_Click.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                Hide();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Disposing removes the tray icon together with the window.
            _notifyIcon.Dispose();
            base.OnClosed(e);
        }
        #endregion


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Slider_Pitch.Value = App.audioProcesserConfigBean.FPitchChange;
            this.Slider_DeNoise.Value = App.audioProcesserConfigBean.FDenoiseLevel;
        }

        /// <summary>
        /// Public and wrapped in Dispatcher.Invoke so it can be called from any thread; format "g"
        /// gives short date plus short time in the current culture.
        /// </summary>
        public void UpdateUserInfoUI()
        {
            Dispatcher.Invoke(() =>
            {
                显示用户名文本.Text = App.userInfo.display_name;
                VIP到期时间文本.Text = App.userInfo.vip_out_time.ToString("g") + " 到期";
            });
        }

        // 更新声音选择面板
        private void UpdateSelectAudioPanel()
        {
            // Rebuilds every tile from scratch; it runs after the scan and again after each
            // selection click so the highlight moves.
            Dispatcher.Invoke(() =>
            {
                Select_Audio_Panel.Children.Clear();

                for (int i = 0; i < App.modelManager.VoiceModelList.Count; i++)
                {
                    // Copies the loop variable because a for-loop variable is shared by all
                    // closures; without this every click handler would see the final value of i.
                    int index = i;
                    ModelBean voiceModel = App.modelManager.VoiceModelList[i];
                    // 确定是否要使用红色框选中这个Item

                    Grid aGrid = new Grid()
                    {
                        Margin = new Thickness(5, 0, 5, 0),
                        Cursor = Cursors.Hand,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    // Only downloaded models, with or without a pending update, can be selected;
                    // clicking a not-downloaded tile does nothing here.
                    aGrid.MouseLeftButtonDown += (s, e) =>
                    {
                        // 可用的模型， 指默认的原声,  已经下载好的, 已经下载好需要更新的
                        if (voiceModel.StatusENU == ModelBean.STATUS_ENU_DOWNLOAD_FINE_AND_NO_UPDATE ||
                        voiceModel.StatusENU == ModelBean.STATUS_ENU_DOWNLOAD_FINE_NEED_UPDATE)
                        {
                            this.SelectAudioIndex = index;
                            // Copies the chosen model's pitch_shift into the shared model manager.
                            App.modelManager.ModelPitchShift = App.modelManager.VoiceModelList[index].pitch_shift;
                            // Selecting index 0, the original-voice entry, turns voice change off;
                            // any other index turns it on.
                            App.NoVoiceChange = this.SelectAudioIndex == 0;
                            // Already on the UI thread, so the nested Dispatcher.Invoke runs
                            // immediately and replaces the tile being clicked.
                            UpdateSelectAudioPanel();
                            // When running, a stop/start cycle makes StartVoice call SwitchModel
                            // for the new index, or skip it for index 0.
                            if (App.deviceManager.BStart)
                            {
                                StopVoice();
                                StartVoice();
                            }
                        }
                    };
                    // 被选中的图标 在右上角， 左侧为声音面板
                    if (i == SelectAudioIndex)
                    {
                        // 30x30 selection badge in the top-right corner; ZIndex 1 draws it above
                        // the icon panel, which is added later at the default ZIndex 0.
                        Grid redFrameGrid = new Grid()
                        {
                            Width = 30,
                            Height = 30,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Top,
                        };
                        Panel.SetZIndex(redFrameGrid, 1);
                        Image selectIcon = new Image()
                        {
                            Source = new BitmapImage(new Uri("/Resources/Icon/声音面板/选中-30.png", UriKind.Relative)),
                        };
                        redFrameGrid.Children.Add(selectIcon);
                        aGrid.Children.Add(redFrameGrid);
                    }

                    // 需要更新的显示更新图标 在左上角
                    if (voiceModel.StatusENU == ModelBean.STATUS_ENU_DOWNLOAD_FINE_NEED_UPDATE)
                    {
                        // Update badge in the top-left corner, drawn above the icon the same way.
                        Grid needUpdateGrid = new Grid()
                        {
                            Width = 30,
                            Height = 30,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top
                        };
                        Panel.SetZIndex(needUpdateGrid, 1);
                        Image needUpdateIcon = new Image()
                        {
                            Source = new BitmapImage(new Uri("/Resources/Icon/声音面板/升级-30.png", UriKind.Relative)),
                            ToolTip = "升级到最新版本",
                        };
                        needUpdateGrid.Children.Add(needUpdateIcon);
                        aGrid.Children.Add(needUpdateGrid);
                    }

                    // Not-downloaded models get a semi-transparent 100x100 mask with the same 20
                    // corner radius as the icon clip, carrying a download icon.
                    if (voiceModel.StatusENU == ModelBean.STATUS_ENU_NOT_DOWNLOAD)
                    {
                        Border masksBorder = new Border()
                        {
                            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BED7D7D7")),
                            CornerRadius = new CornerRadius(20),
                            Width = 100,
                            Height = 100,
                            VerticalAlignment = VerticalAlignment.Top,
                        };
                        Panel.SetZIndex(masksBorder, 1);
                        Image notDownloadIcon = new Image
                        {
                            Width = 50,
                            Height = 50,
                            Source = new BitmapImage(new Uri("/Resources/Icon/声音面板/下载.png", UriKind.Relative)),
                            ToolTip = "下载"
                        };

                        masksBorder.Child = notDownloadIcon;

                        aGrid.Children.Add(masksBorder);
                    }


                    // Icon clipped to a 100x100 square with 20-pixel rounded corners.
                    Image voiceModelIconImage = new Image
                    {
                        Width = 100,
                        Height = 100,
                        Clip = new RectangleGeometry(new Rect(0, 0, 100, 100), 20, 20),
                    };

                    // Models with icon_file load their icon from its download_url; the rest, such
                    // as the inserted original-voice entry, use the bundled avatar.
                    if (voiceModel.icon_file != null)
                    {
                        voiceModelIconImage.Source = new BitmapImage(new Uri(voiceModel.icon_file.download_url));
                    }
                    else
                    {
                        voiceModelIconImage.Source = new BitmapImage(new Uri("/Resources/Icon/主窗口/原声头像.png", UriKind.Relative));
                    }

                    // The selected name is 18pt and bold, the rest 16pt.
                    TextBlock voiceModelNameText = new TextBlock
                    {
                        Text = voiceModel.display_name,
                        FontSize = i == this.SelectAudioIndex ? 18 : 16,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // 被选中的 文字需要是加粗的
                    if (i == SelectAudioIndex)
                    {
                        voiceModelNameText.FontWeight = FontWeights.Bold;
                    }
                    // Icon above name; this panel is added to aGrid after the badges and mask, but
                    // their ZIndex 1 keeps them on top.
                    StackPanel voiceModelPanel = new StackPanel();
                    voiceModelPanel.Children.Add(voiceModelIconImage);
                    voiceModelPanel.Children.Add(voiceModelNameText);

                    aGrid.Children.Add(voiceModelPanel);

                    // Tiles are appended in VoiceModelList order, so tile position equals list
                    // index.
                    Select_Audio_Panel.Children.Add(aGrid);
                }
            });
        }

        #region 左右侧advertise相关
        private void UpdateAllAdvertiseUI()
        {
            UpdateLeftAdvertiseUI();
            UpdateTopAdvertiseUI();
        }

        private void UpdateLeftAdvertiseUI()
        {
            // Text ads for the left column; the panel is cleared first, so calling this again
            // replaces rather than appends.
            List<AdvertiseBean> validLeftAdvertiseList = App.AdvertiseMap[UpServerAPI.ENU_ADV_SHOW_PLACE_MAIN_WINDOW_LEFT_TEXT];

            Left_Advertise_Stack_Panel.Children.Clear();

            // One TextBlock per ad; only ads with activate_jump_url get a hand cursor and click
            // handler.
            foreach (AdvertiseBean advertiseBean in validLeftAdvertiseList)
            {
                TextBlock advertiseLeftText = new TextBlock();
                advertiseLeftText.FontSize = 18;
                advertiseLeftText.Margin = new Thickness(0, 5, 0, 5);
                advertiseLeftText.Text = advertiseBean.text_content;

                // 如果允许跳转, 设置点击事件
                if (advertiseBean.activate_jump_url)
                {
                    advertiseLeftText.Cursor = System.Windows.Input.Cursors.Hand;
                    advertiseLeftText.MouseLeftButtonDown += (sender, e) =>
                    {
                        // A foreach variable is fresh on each iteration, so each handler opens its
                        // own ad's URL.
                        OpenJumpUrl(advertiseBean.jump_url);
                    };
                }

                Left_Advertise_Stack_Panel.Children.Add(advertiseLeftText);
            }
        }

        private void UpdateTopAdvertiseUI()
        {
            // Image ads for the top banner.
            List<AdvertiseBean> validTopAdvertiseList = App.AdvertiseMap[UpServerAPI.ENU_ADV_SHOW_PLACE_MAIN_WINDOW_TOP_IMAGE];

            Right_Top_Advertise_Panel.Children.Clear();

            int start = topAdvertisePageIndex;
            // Shows at most one ad starting at topAdvertisePageIndex: with 3 ads and start 0,
            // count = min(3, 1) = 1; with an empty list and start 0, count = 0 and nothing is
            // shown.
            int count = Math.Min(validTopAdvertiseList.Count - start, 1);  // 展示页码数量是固定的1页
            List<AdvertiseBean> showAdvertiseList = validTopAdvertiseList.GetRange(start, count);
            // Each image goes into the next grid column; with one ad per page that is column 0.
            int colIndex = 0;
            foreach (AdvertiseBean adItem in showAdvertiseList)
            {
                Image image = new Image()
                {
                    Height = 240,
                    Width = 885,
                    Clip = new RectangleGeometry(new Rect(0, 0, 885, 240), 20, 20),
                };

                // Without oss_file the image has no source but still takes space and can be
                // clicked.
                if (adItem.oss_file != null)
                {
                    BitmapImage webImage = new BitmapImage(new Uri(adItem.oss_file.download_url));
                    // Source is assigned only when the download completes, so the banner stays
                    // blank until the bitmap arrives.
                    webImage.DownloadCompleted += (s, e) =>
                    {
                        image.Source = webImage;
                    };
                }

                Grid.SetColumn(image, colIndex++);

                // 如果允许跳转, 设置点击事件
                if (adItem.activate_jump_url)
                {
                    image.Cursor = System.Windows.Input.Cursors.Hand;
                    image.MouseLeftButtonDown += (sender, e) =>
                    {
                        OpenJumpUrl(adItem.jump_url);
                    };
                }

                Right_Top_Advertise_Panel.Children.Add(image);
            }
        }

        // 只在浏览器中打开 http/https 跳转链接
        private static void OpenJumpUrl(string url)
        {
            // Only absolute http or https URLs are opened; relative, other-scheme, empty or null
            // input makes TryCreate or the scheme test fail and is ignored.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                // Starts the normalised AbsoluteUri rather than the raw string.
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }
        #endregion

        #region 感叹号按钮区域


        /// <summary>
        /// The pipeline is stopped before the device dialog opens and its prior state saved in
        /// lastStartFlag for the Closed handler.
        /// </summary>
        private void Button_ASIO_Setting_Click(object sender, RoutedEventArgs e)
        {
            ShowLoading();
            lastStartFlag = App.deviceManager.BStart;
            // 如果原先运行中, 停止
            if (lastStartFlag)
            {
                App.deviceManager.StopPipeline();
            }
            ASIOSettingWindow aSIOSettingWindow = new ASIOSettingWindow();
            aSIOSettingWindow.Closed += ASIO_Setting_Window_Close;
            aSIOSettingWindow.ShowInTaskbar = false;
            aSIOSettingWindow.Owner = this;
            aSIOSettingWindow.Topmost = true;
            // ShowDialog blocks until the dialog closes, and the Closed handler has run by the
            // time it returns.
            aSIOSettingWindow.ShowDialog();
        }

        /// <summary>
        /// Device fields are copied only on Confirme, but the pipeline is restarted whenever it was
        /// running before, so a cancelled dialog restarts with the old device settings.
        /// </summary>
        private void ASIO_Setting_Window_Close(object sender, EventArgs e)
        {
            StopLoading();
            ASIOSettingWindow aSIOSettingWindow = sender as ASIOSettingWindow;
            if (aSIOSettingWindow.Confirme)
            {
                App.deviceManager.SelectDeviceIndex = aSIOSettingWindow.SelectDeviceIndex;
                App.deviceManager.SelectASIODeviceName = aSIOSettingWindow.SelectASIODeviceName;
                App.deviceManager.AsioSelectInputChanelIndex = aSIOSettingWindow.AsioSelectInputChanelIndex;
                App.deviceManager.AsioSelectOutputChanelIndex = aSIOSettingWindow.AsioSelectOutputChanelIndex;
                App.deviceManager.SelectInputChanelName = aSIOSettingWindow.SelectInputChanelName;
                App.deviceManager.SelectOutputChanelName = aSIOSettingWindow.SelectOutputChanelName;
            }
            // 如果原先运行中, 停止后重新开始，更新引用的声卡配置，否则直接退出
            if (lastStartFlag)
            {
                App.deviceManager.StartPipeline();
            }

            // 手动触发显示更新
            Text_DeviceName.GetBindingExpression(TextBlock.TextProperty)?.UpdateTarget();
            // The device fields are set directly, so the bound texts are told to re-read their
            // source; ?. skips any text with no binding on TextProperty.
            Text_InputChanels.GetBindingExpression(TextBlock.TextProperty)?.UpdateTarget();
            Text_OntputChanels.GetBindingExpression(TextBlock.TextProperty)?.UpdateTarget();
        }

        /// <summary>
        /// Same modal pattern as the ASIO dialog, but the pipeline is left running.
        /// </summary>
        private void Button_Basic_Setting_Click(object sender, RoutedEventArgs e)
        {
            ShowLoading();
            BasicSettingWindow basicSettingWindow = new BasicSettingWindow();
            basicSettingWindow.Closed += Basic_Setting_Window_Close;
            basicSettingWindow.ShowInTaskbar = false;
            basicSettingWindow.Owner = this;
            basicSettingWindow.Topmost = true;
            basicSettingWindow.ShowDialog();
        }

        /// <summary>
        /// On Confirme the four flags are copied, then the boot flag is mirrored into the current
        /// user's Run registry key.
        /// </summary>
        private void Basic_Setting_Window_Close(object sender, EventArgs e)
        {
            StopLoading();
            BasicSettingWindow basicSettingWindow = sender as BasicSettingWindow;
            if (basicSettingWindow.Confirme)
            {
                App.basicSettingConfigBean.BasicSettingStartWhenBoot = basicSettingWindow.StarWhenBoot;
                App.basicSettingConfigBean.BasicSettingAutoConfigPriWhenStart = basicSettingWindow.AutoConfigPriWhenStart;
                App.basicSettingConfigBean.BasicSettingAudoLogin = basicSettingWindow.AutoLogin;
                App.basicSettingConfigBean.BasicSettingToStatusBarWhenClose = basicSettingWindow.ToStatusBarWhenClose;
                // 开机自启: 写入或删除当前用户的 Run 项
                using (Microsoft.Win32.RegistryKey runKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (App.basicSettingConfigBean.BasicSettingStartWhenBoot)
                    {
                        // The executable path is quoted so a path with spaces stays one command.
                        runKey.SetValue("SymeLor", "\"" + Assembly.GetEntryAssembly().Location + "\"");
                    }
                    else
                    {
                        // Passing false means a missing value is not an error.
                        runKey.DeleteValue("SymeLor", false);
                    }
                }
            }
        }

        private void Button_Advance_Setting_Click(object sender, RoutedEventArgs e)
        {
            ShowLoading();
            AdvanceSettingWindow advanceSettingWindow = new AdvanceSettingWindow();
            advanceSettingWindow.Closed += Advance_Setting_Window_Close;
            advanceSettingWindow.ShowInTaskbar = false;
            advanceSettingWindow.Owner = this;
            advanceSettingWindow.Topmost = true;
            advanceSettingWindow.ShowDialog();
        }

        /// <summary>
        /// Values are copied into the advanced config only on Confirme; nothing here restarts the
        /// pipeline or changes the debug labels.
        /// </summary>
        private void Advance_Setting_Window_Close(object sender, EventArgs e)
        {
            StopLoading();
            AdvanceSettingWindow advanceSettingWindow = sender as AdvanceSettingWindow;
            if (advanceSettingWindow.Confirme)
            {
                App.advanceSettingConfigBean.iDAWSampleRate = advanceSettingWindow.IDAWSampleRate;

                App.advanceSettingConfigBean.fCrossFadeLength = advanceSettingWindow.FCrossFadeLength;
                App.advanceSettingConfigBean.fSampleVolumeWorkActiveVal = advanceSettingWindow.FSampleVolumeWorkActiveVal;
                App.advanceSettingConfigBean.fPrefixLength = advanceSettingWindow.FPrefixLength;
                App.advanceSettingConfigBean.fMaxSliceLength = advanceSettingWindow.FMaxSliceLength;

                App.advanceSettingConfigBean.fECOModelSafeLength = advanceSettingWindow.FECOModelSafeLength;

                App.advanceSettingConfigBean.SOLASearchWindowTime = advanceSettingWindow.SOLASearchWindowTime1;
                App.advanceSettingConfigBean.SOLASearchStepTime = advanceSettingWindow.SOLASearchStepTime1;

                App.advanceSettingConfigBean.BufferSizeMs = advanceSettingWindow.BufferSizeMs;

                App.advanceSettingConfigBean.bRealTimeECO = advanceSettingWindow.BRealTimeECO;

                App.advanceSettingConfigBean.bEnableDebug = advanceSettingWindow.BEnableDebug;
                App.advanceSettingConfigBean.bEnableSOLA = advanceSettingWindow.BEnableSOLA;
                App.advanceSettingConfigBean.iHopSize = advanceSettingWindow.IHopSize;

            }
        }

        #endregion


        #region 左下角按钮区域
        /// <summary>
        /// Anything but OK in the confirmation returns before logout starts.
        /// </summary>
        private void 注销并退出按钮_click(object sender, EventArgs e)
        {
            if (System.Windows.MessageBox.Show("确认要注销登录并退出吗？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {

            }
            else
            {
                return;
            }
            // Logout runs on a worker; ShowLoading marshals itself, and the callback clears the
            // stored key before the loading overlay is removed and the application shuts down.
            Task.Run(() =>
            {
                ShowLoading();
                App.upServerAPI.LogoutAPIKey(App.userKeepLogin.XAPIKey, this, () =>
                {
                    App.userKeepLogin.XAPIKey = null;
                    window.Dispatcher.Invoke(() =>
                    {
                        StopLoading();
                        System.Windows.Application.Current.Shutdown();
                    });
                });
            });
        }

        #endregion


        #region 调音台区域
        /// <summary>
        /// Needs a selected model; the pipeline starts first, and the loading overlay stays up
        /// until SwitchModel reports back, unless voice change is off.
        /// </summary>
        private void StartVoice()
        {
            // 判断启动开关的逻辑
            if (SelectAudioIndex > -1)
            {
                ShowLoading();
                App.deviceManager.StartPipeline();
                if (App.NoVoiceChange)
                {
                    StopLoading();
                }
                else
                {
                    // SwitchModel receives the picker index, which counts the original-voice entry
                    // at 0.
                    Task.Run(() =>
                    {
                        App.localServerManager.SwitchModel(this, this.SelectAudioIndex, () =>
                        {
                            StopLoading();
                        });
                    });
                }
            }
            else
            {
                // 没有选择模型,触发了总开光选中动作，只好打回去
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // BeginInvoke defers the uncheck until the current Checked handling finishes;
                    // the uncheck then raises Unchecked, whose StopVoice does nothing because
                    // nothing started.
                    ToggleButton_Start_Stop.IsChecked = false;
                }));
            }
        }


        /// <summary>
        /// Does nothing when the pipeline is not running, so repeated or programmatic unchecks are
        /// harmless.
        /// </summary>
        private void StopVoice()
        {
            if (App.deviceManager.BStart)
            {
                App.deviceManager.StopPipeline();
            }
        }

        /// <summary>
        /// 注意 tb_start 事件会响应代码中的设置，慎用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleButton_Start_Stop_Checked(object sender, RoutedEventArgs e)
        {
            // With no sound card chosen an error box is shown, the toggle is reset after 0.1 s
            // through the Dispatcher, and return keeps StartVoice from running.
            if (App.deviceManager.SelectDeviceIndex == -1)
            {
                System.Windows.Forms.MessageBox.Show("你还没有选择声卡!", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(0.1f));
                    this.Dispatcher.Invoke(() =>
                    {
                        (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                    });
                });
                return;
            }
            // StartVoice may also reset the toggle itself when no model is selected.
            StartVoice();
        }

        /// <summary>
        /// Every uncheck, including the ones made in code above, reaches StopVoice.
        /// </summary>
        private void ToggleButton_Start_Stop_UnChecked(object sender, RoutedEventArgs e)
        {
            StopVoice();
        }


        // 升降调逻辑
        private void Slider_Pitch_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Each slider move writes straight into the shared audio config as a float.
            App.audioProcesserConfigBean.FPitchChange = (float)Slider_Pitch.Value;
        }

        // 光滑处理逻辑
        private void Slider_DeNoise_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same as the pitch slider, for the denoise level.
            App.audioProcesserConfigBean.FDenoiseLevel = (float)Slider_DeNoise.Value;
        }

        #endregion


        #region  实时统计耗时

        /// <summary>
        /// Shows the mask and loading layers; Dispatcher.Invoke lets worker threads such as the
        /// logout task call it.
        /// </summary>
        private void ShowLoading()
        {
            Dispatcher.Invoke(() =>
            {
                遮罩层.Visibility = Visibility.Visible;
                遮罩层.IsEnabled = false;
                Loading层.Visibility = Visibility.Visible;
                Loading层.IsEnabled = false;
            });
        }

        /// <summary>
        /// Public so it can be passed as a completion callback, as in StartVoice and the settings
        /// Closed handlers.
        /// </summary>
        public void StopLoading()
        {
            Dispatcher.Invoke(() =>
            {
                遮罩层.Visibility = Visibility.Collapsed;
                遮罩层.IsEnabled = false;
                Loading层.Visibility = Visibility.Collapsed;
                Loading层.IsEnabled = false;
            });
        }

        /// <summary>
        /// Maps Volume in dB onto a 0-100 bar and shows the running average of the last 50
        /// readings.
        /// </summary>
        public void UpdateVolumeBar()
        {
            Task.Run(() =>
            {
                try
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // Only the top 60 dB is shown: -30 dB gives (-30 + 60) / 60 * 100 = 50,
                        // -60 dB gives 0, and values outside -60..0 fall outside 0..100 as nothing
                        // here clamps them.
                        float volumeLevel = (App.deviceManager.Volume + 60) / 60 * 100;  // 取前60dB的音量
                        lastDbList[lastDbListIndex] = volumeLevel;
                        // lastDbListIndex 保持在允许的取值范围内
                        lastDbListIndex++;
                        // Wraps the ring buffer index so slots are reused in order.
                        if (lastDbListIndex == lastDbList.Count)
                        {
                            lastDbListIndex = 0;
                        }

                        // 求lastDbList的和
                        float sumVolumeLevel = 0;
                        // Sums all 50 slots, including zero slots that are not yet filled.
                        for (int i = 0; i < lastDbList.Count; i++)
                        {
                            sumVolumeLevel += lastDbList[i];
                        }
                        // 更新 音量柱状图， 显示为 lastDbList 的平均值
                        float avgVolumeLevel = sumVolumeLevel / lastDbList.Count;
                        // Shows the mean, e.g. 50 readings of 50 give 2500 / 50 = 50.
                        音量条.Value = avgVolumeLevel;
                    });
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    // 程序关闭会抛出此错误
                }
            });

        }

        /// <summary>
        /// The debug flag is checked on the worker before any dispatch, so nothing is queued to the
        /// UI thread when debugging is off.
        /// </summary>
        public void UpdateChunkUseTimeText()
        {
            Task.Run(() =>
            {
                if (App.advanceSettingConfigBean.bEnableDebug)
                {
                    try
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            float useTime = App.audioProcesser.chunkUseTimeMs;
                            //显示特定格式
                            buffer处理耗时文本.Text = String.Format("{0} ms", useTime);
                        });
                    }
                    catch (System.Threading.Tasks.TaskCanceledException)
                    {
                        // 程序关闭会抛出此错误
                    }
                }
            });
        }

        /// <summary>
        /// Updated whatever the debug flag, even when its label is collapsed.
        /// </summary>
        public void UpdateLatencyText()
        {
            Task.Run(() =>
            {
                try
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        float useTime = App.audioProcesser.fAllUseTime;
                        //显示特定格式
                        整体延迟文本.Text = String.Format("{0} ms", useTime);
                    });
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    // 程序关闭会抛出此错误
                }
            });
        }

        #endregion
        /// <summary>
        /// 窗口最小化按钮点击事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件对象</param>
        private void 最小化按钮_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing triggers Window_StateChanged, which hides the window to the tray.
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 窗口关闭按钮点击事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件对象</param>
        private void 关闭窗口按钮_Click(object sender, RoutedEventArgs e)
        {
            // 关闭时最小化到托盘: Window_StateChanged 会隐藏窗口
            if (App.basicSettingConfigBean.BasicSettingToStatusBarWhenClose)
            {
                this.WindowState = WindowState.Minimized;
                // Returning skips Close, so the window and its tray icon stay alive.
                return;
            }
            // Closing runs OnClosed, which disposes the tray icon.
            this.Close();
        }
        /// <summary>
        /// 窗口左键按下事件 用于窗口拖动
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件对象</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 使窗口支持拖拽
            DragMove();
        }
    }
}
