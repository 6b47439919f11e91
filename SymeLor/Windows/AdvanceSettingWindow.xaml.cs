/*
 * A modal settings dialog that copies the current advanced audio settings from the application's
 * shared config objects into its own properties and binds its controls to itself. The user can
 * edit the values, reset them to the application's stored defaults, or close the dialog. Only the
 * OK button sets Confirme, so whoever opened the window can tell a confirmed close from a cancel.
 * The dialog never writes the edited values back to the config objects itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace SymeLor.Windows
{
    /// <summary>
    /// AdvanceSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AdvanceSettingWindow : Window
    {
        /// <summary>
        /// These setters only store the value and raise no change notification, so a bound control
        /// does not update when code assigns to them.
        /// </summary>
        public int IDAWSampleRate { get => iDAWSampleRate; set { iDAWSampleRate = value; } }
        public float FSafeZoneLength { get => fSafeZoneLength; set { fSafeZoneLength = value; } }
        public float FCrossFadeLength { get => fCrossFadeLength; set { fCrossFadeLength = value; } }
        public float FSampleVolumeWorkActiveVal { get => fSampleVolumeWorkActiveVal; set { fSampleVolumeWorkActiveVal = value; } }
        public float FPrefixLength { get => fPrefixLength; set { fPrefixLength = value; } }
        public float FMaxSliceLength { get => fMaxSliceLength; set { fMaxSliceLength = value; } }
        public float FECOModelSafeLength { get => fECOModelSafeLength; set { fECOModelSafeLength = value; } }
        public float SOLASearchWindowTime1 { get => SOLASearchWindowTime; set { SOLASearchWindowTime = value; } }
        public float SOLASearchStepTime1 { get => SOLASearchStepTime; set { SOLASearchStepTime = value; } }
        public float BufferSizeMs { get => bufferSizeMs; set { bufferSizeMs = value; } }
        public bool BRealTimeECO { get => bRealTimeECO; set { bRealTimeECO = value; } }
        public bool BEnableDebug { get => bEnableDebug; set { bEnableDebug = value; } }
        public bool BEnableSOLA { get => bEnableSOLA; set { bEnableSOLA = value; } }
        public int IHopSize { get => iHopSize; set { iHopSize = value; } }
        /// <summary>
        /// Stays false unless OK is clicked. Cancel, Escape and the title bar close leave it false.
        /// </summary>
        public bool Confirme { get => confirme; set => confirme = value; }

        private bool confirme = false;
        private int iDAWSampleRate;
        private float fSafeZoneLength;
        private float fCrossFadeLength;
        private float fSampleVolumeWorkActiveVal;
        private float fPrefixLength;
        private float fMaxSliceLength;
        private float fECOModelSafeLength;
        private float SOLASearchWindowTime;
        private float SOLASearchStepTime;
        private float bufferSizeMs;
        private bool bRealTimeECO;
        private bool bEnableDebug;
        private bool bEnableSOLA;
        private int iHopSize;
        public AdvanceSettingWindow()
        {
            InitializeComponent();
            IDAWSampleRate = App.advanceSettingConfigBean.iDAWSampleRate;
            // This one value comes from audioProcesserConfigBean, while every other value is read
            // from advanceSettingConfigBean.
            FSafeZoneLength = App.audioProcesserConfigBean.FSafeZoneLength;
            FCrossFadeLength = App.advanceSettingConfigBean.fCrossFadeLength;
            FSampleVolumeWorkActiveVal = App.advanceSettingConfigBean.fSampleVolumeWorkActiveVal;
            FPrefixLength = App.advanceSettingConfigBean.fPrefixLength;
            FMaxSliceLength = App.advanceSettingConfigBean.fMaxSliceLength;
            FECOModelSafeLength = App.advanceSettingConfigBean.fECOModelSafeLength;
            SOLASearchWindowTime1 = App.advanceSettingConfigBean.SOLASearchWindowTime;
            SOLASearchStepTime1 = App.advanceSettingConfigBean.SOLASearchStepTime;
            BufferSizeMs = App.advanceSettingConfigBean.BufferSizeMs;
            BRealTimeECO = App.advanceSettingConfigBean.bRealTimeECO;
            BEnableDebug = App.advanceSettingConfigBean.bEnableDebug;
            BEnableSOLA = App.advanceSettingConfigBean.bEnableSOLA;
            IHopSize = App.advanceSettingConfigBean.iHopSize;

            // This is set only after every property holds its loaded value, so the bindings read
            // those values when they first attach. Because the properties send no notifications,
            // values assigned after this line would not appear in the controls.
            DataContext = this;
        }

        /// <summary>
        /// Replaces all fourteen values with the DEFAULT_ entries from the application settings. It
        /// changes only this window's properties, not the shared config objects.
        /// </summary>
        private void Button_LOAD_DEFAULT_Click(object sender, RoutedEventArgs e)
        {
            IDAWSampleRate = Properties.Settings.Default.DEFAULT_iDAWSampleRate;
            FSafeZoneLength = Properties.Settings.Default.DEFAULT_fSafeZoneLength;
            FCrossFadeLength = Properties.Settings.Default.DEFAULT_fCrossFadeLength;
            FSampleVolumeWorkActiveVal = Properties.Settings.Default.DEFAULT_fSampleVolumeWorkActiveVal;
            FPrefixLength = Properties.Settings.Default.DEFAULT_fPrefixLength;
            FMaxSliceLength = Properties.Settings.Default.DEFAULT_fMaxSliceLength;
            FECOModelSafeLength = Properties.Settings.Default.DEFAULT_fECOModelSafeLength;
            SOLASearchWindowTime1 = Properties.Settings.Default.DEFAULT_SOLASearchWindowTime;
            SOLASearchStepTime1 = Properties.Settings.Default.DEFAULT_SOLASearchStepTime;
            BufferSizeMs = Properties.Settings.Default.DEFAULT_bufferSizeMs;
            BRealTimeECO = Properties.Settings.Default.DEFAULT_bRealTimeECO;
            BEnableDebug = Properties.Settings.Default.DEFAULT_bEnableDebug;
            BEnableSOLA = Properties.Settings.Default.DEFAULT_bEnableSOLA;
            IHopSize = Properties.Settings.Default.DEFAULT_iHopSize;
            // The plain setters raise no change event, so the controls would keep showing the old
            // values. Each bound IsChecked and Text binding is told to re-read its source. A
            // control of any other type bound to these properties would keep its old value.
            this.FindVisualChildren<ToggleButton>(toggleButton =>
            {
                BindingExpression expression = toggleButton.GetBindingExpression(ToggleButton.IsCheckedProperty);
                // A control with no binding on this property returns null and is skipped.
                expression?.UpdateTarget();
            });
            this.FindVisualChildren<TextBox>(textBox => {
                BindingExpression expression = textBox.GetBindingExpression(TextBox.TextProperty);
                expression?.UpdateTarget();
            });
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Marks the edits as confirmed before closing, so Confirme is already true once the window
        /// has closed.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            Confirme = true;
            this.Close();
        }
        private void Button_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Escape closes the window like Cancel and leaves Confirme false.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Check if the key pressed is the Escape key
            if (e.Key == Key.Escape)
            {
                // Close the window
                this.Close();
            }
        }
    }
}
