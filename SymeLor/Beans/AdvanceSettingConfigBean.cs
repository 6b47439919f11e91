/*
 * Exposes thirteen advanced audio settings as instance properties. Each one is a thin wrapper over
 * the same-named entry in Settings.Default, so the bean holds no state of its own and every
 * instance sees the same values. Every setter writes the value and then calls Save at once, so
 * each assignment is persisted on its own: setting five properties writes the settings store five
 * times. Several keys are shared with AudioProcesserConfigBean, so a change made through either
 * class is seen by the other.
 */
using SymeLor.Properties;
namespace SymeLor.Beans
{

    public class AdvanceSettingConfigBean
    {

        public int iDAWSampleRate
        {
            get { return Settings.Default.iDAWSampleRate; }
            set
            {
                Settings.Default.iDAWSampleRate = value;
                Settings.Default.Save();
            }
        }
        public float fCrossFadeLength { get => Settings.Default.fCrossFadeLength; set { Settings.Default.fCrossFadeLength = value; Settings.Default.Save(); } }
        public int iHopSize { get => Settings.Default.iHopSize; set { Settings.Default.iHopSize = value; Settings.Default.Save(); } }
        public float fSampleVolumeWorkActiveVal { get => Settings.Default.fSampleVolumeWorkActiveVal; set { Settings.Default.fSampleVolumeWorkActiveVal = value; Settings.Default.Save(); } }
        public float fPrefixLength { get => Settings.Default.fPrefixLength; set { Settings.Default.fPrefixLength = value; Settings.Default.Save(); } }
        public float fMaxSliceLength { get => Settings.Default.fMaxSliceLength; set { Settings.Default.fMaxSliceLength = value; Settings.Default.Save(); } }
        public float fECOModelSafeLength { get => Settings.Default.fECOModelSafeLength; set { Settings.Default.fECOModelSafeLength = value; Settings.Default.Save(); } }
        /// <summary>
        /// SOLASearchWindowTime and SOLASearchStepTime have no counterpart in
        /// AudioProcesserConfigBean.
        /// </summary>
        public float SOLASearchWindowTime { get => Settings.Default.SOLASearchWindowTime; set { Settings.Default.SOLASearchWindowTime = value; Settings.Default.Save(); } }
        public float SOLASearchStepTime { get => Settings.Default.SOLASearchStepTime; set { Settings.Default.SOLASearchStepTime = value; Settings.Default.Save(); } }
        /// <summary>
        /// Unlike its neighbours, the public name differs from the settings key, which is spelled
        /// bufferSizeMs.
        /// </summary>
        public float BufferSizeMs { get => Settings.Default.bufferSizeMs; set { Settings.Default.bufferSizeMs = value; Settings.Default.Save(); } }
        public bool bRealTimeECO { get => Settings.Default.bRealTimeECO; set { Settings.Default.bRealTimeECO = value; Settings.Default.Save(); } }
        public bool bEnableDebug { get => Settings.Default.bEnableDebug; set { Settings.Default.bEnableDebug = value; Settings.Default.Save(); } }
        public bool bEnableSOLA { get => Settings.Default.bEnableSOLA; set { Settings.Default.bEnableSOLA = value; Settings.Default.Save(); } }
    }
}
