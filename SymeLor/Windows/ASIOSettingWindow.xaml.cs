/*
 * Lets the user pick an ASIO driver plus one input and one output channel pair, and keeps the
 * choice in public properties, with Confirme marking it as accepted. Choosing a driver opens it
 * through App.deviceManager.AsioOut just long enough to read its channel counts and names, then
 * stops and disposes it. Channels are listed in pairs, and each pair's first channel number is
 * what gets stored. So the list position times two gives the channel, and the stored channel
 * divided by two gives back the position. Earlier choices kept in App.deviceManager are used to
 * preselect the lists.
 */
using NAudio.Dsp;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SymeLor.Windows
{
    /// <summary>
    /// ASIOSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ASIOSettingWindow : Window
    {
        /// <summary>
        /// Set only by OK. Cancel and Escape close the window with it still false, while the
        /// selection properties keep the last choices.
        /// </summary>
        private bool confirme = false;

        public bool Confirme { get => confirme; set => confirme = value; }
        public int AsioSelectOutputChanelIndex { get => asioSelectOutputChanelIndex; set => asioSelectOutputChanelIndex = value; }
        public int AsioSelectInputChanelIndex { get => asioSelectInputChanelIndex; set => asioSelectInputChanelIndex = value; }
        public int SelectDeviceIndex { get => selectDeviceIndex; set => selectDeviceIndex = value; }
        public string SelectASIODeviceName { get => selectASIODeviceName; set => selectASIODeviceName = value; }
        public string SelectInputChanelName { get => selectInputChanelName; set => selectInputChanelName = value; }
        public string SelectOutputChanelName { get => selectOutputChanelName; set => selectOutputChanelName = value; }

        private int selectDeviceIndex = -1;
        private string selectASIODeviceName = "";
        private int asioSelectOutputChanelIndex = -1;
        private string selectInputChanelName = "";
        private int asioSelectInputChanelIndex = -1;
        private string selectOutputChanelName = "";

        public ASIOSettingWindow()
        {
            InitializeComponent();
            List<string> currentDeviceList = new List<string>();
            for (int i = 0; i < NAudio.Wave.AsioOut.GetDriverNames().Length; i++)
            {
                currentDeviceList.Add(NAudio.Wave.AsioOut.GetDriverNames()[i]);
            }
            foreach (var device in currentDeviceList)
            {
                ASIODeviceComboBox.Items.Add(device);
            }
            // 如果有设备就选择第一个默认开启
            if (currentDeviceList.Count > 0)
            {
                // Setting SelectedIndex fires ASIODeviceComboBox_SelectionChanged, which opens the
                // driver and fills the channel lists. A stored index of -1 passes this check and
                // leaves nothing selected.
                if (App.deviceManager.SelectDeviceIndex < currentDeviceList.Count)
                {
                    ASIODeviceComboBox.SelectedIndex = App.deviceManager.SelectDeviceIndex;
                }
                else
                {
                    ASIODeviceComboBox.SelectedIndex = 0;
                }
            }
        }

        private void ASIODeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectASIODeviceName = ASIODeviceComboBox.SelectedItem as string;
            // The name and index are recorded before the driver is opened, so they hold the new
            // choice even when opening fails.
            SelectDeviceIndex = (sender as ComboBox).SelectedIndex;
            try
            {
                App.deviceManager.AsioOut = new NAudio.Wave.AsioOut(selectASIODeviceName);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("声卡初始化失败", "错误",
                                      System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // On failure the channel lists keep what they held before.
                return;
            }

            int inputChanCount = App.deviceManager.AsioOut.DriverInputChannelCount;
            int outputChanCount = App.deviceManager.AsioOut.DriverOutputChannelCount;
            // Clearing the items raises the channel SelectionChanged handlers with no selected
            // item, which is why those handlers check for null.
            ASIOInputChanelComboBox.Items.Clear();
            //注意可能是单数
            for (int i = 0; i < (inputChanCount + 1) / 2; i++)
            {
                // Neighbouring channels are paired, and an odd count leaves the last one alone: 5
                // inputs give (5 + 1) / 2 = 3 entries, for channels 0 and 1, channels 2 and 3, and
                // channel 4 by itself.
                int t1 = i * 2;
                int t2 = (i * 2) + 1;
                if (t2 < inputChanCount)
                {
                    ASIOInputChanelComboBox.Items.Add(App.deviceManager.AsioOut.AsioInputChannelName(t1) + " + " + App.deviceManager.AsioOut.AsioInputChannelName(t2));
                }
                else
                {
                    ASIOInputChanelComboBox.Items.Add(App.deviceManager.AsioOut.AsioInputChannelName(t1));
                }
            }
            // The stored value is a channel number, halved to find its pair. Integer division maps
            // -1 to 0, so with no earlier choice the first pair is selected, while a number at or
            // above the count leaves nothing selected.
            if (App.deviceManager.AsioSelectInputChanelIndex < inputChanCount)
            {
                //选择一个
                ASIOInputChanelComboBox.SelectedIndex = App.deviceManager.AsioSelectInputChanelIndex/2;
            }

            ASIOOutputChanelComboBox.Items.Clear();
            //注意可能是单数
            for (int j = 0; j < (outputChanCount + 1) / 2; j++)
            {
                int t1 = j * 2;
                int t2 = (j * 2) + 1;
                //可以获取两个
                if (t2 < outputChanCount)
                {
                    ASIOOutputChanelComboBox.Items.Add(App.deviceManager.AsioOut.AsioOutputChannelName(t1) + " + " + App.deviceManager.AsioOut.AsioOutputChannelName(t2));
                }
                else
                {
                    ASIOOutputChanelComboBox.Items.Add(App.deviceManager.AsioOut.AsioOutputChannelName(t1));
                }
            }
            if (App.deviceManager.AsioSelectOutputChanelIndex < outputChanCount)
            {
                ASIOOutputChanelComboBox.SelectedIndex = App.deviceManager.AsioSelectOutputChanelIndex/2;
            }

            // The instance left in App.deviceManager.AsioOut is disposed here.
            App.deviceManager.AsioOut.Stop();
            App.deviceManager.AsioOut.Dispose();
        }

        private void ASIOInputChanelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox.SelectedItem != null)
            {

                // Stores the first channel of the chosen pair; for example, entry 2 gives channel
                // 4.
                asioSelectInputChanelIndex = comboBox.SelectedIndex *2 ;
                selectInputChanelName = comboBox.SelectedItem.ToString();
            }
        }

        private void ASIOOutputChanelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedItem != null)
            {
                asioSelectOutputChanelIndex = (sender as ComboBox).SelectedIndex *2;
                selectOutputChanelName = (sender as ComboBox).SelectedItem.ToString();
            }
        }



        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            confirme = true;
            this.Close();
        }

        private void Button_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
    }
}
