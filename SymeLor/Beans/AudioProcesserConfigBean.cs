/*
 * Exposes the audio processing settings as properties that read and write Settings.Default
 * directly, so instances hold no state and all share the stored values. Each setter assigns the
 * value and then calls Save immediately, so every single change is persisted. Most keys are the
 * same ones AdvanceSettingConfigBean wraps, and a write through either class is visible through
 * the other. FSafeZoneLength, FPitchChange and FDenoiseLevel appear only here.
 */
using SymeLor.Properties;
using System.Windows;

namespace SymeLor.Beans
{
    public class AudioProcesserConfigBean
    {

        /// <summary>
        /// Same settings key as iDAWSampleRate in AdvanceSettingConfigBean.
        /// </summary>
        public int IDAWSampleRate
        {
            get { return Settings.Default.iDAWSampleRate; }
            set
            {
                Settings.Default.iDAWSampleRate = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// No range is enforced here; whatever float is assigned, negative or zero included, is
        /// saved as is.
        /// </summary>
        public float FSafeZoneLength
        {
            get { return Settings.Default.fSafeZoneLength; }
            set
            {
                Settings.Default.fSafeZoneLength = value;
                Settings.Default.Save();
            }
        }

        public float FCrossFadeLength
        {
            get { return Settings.Default.fCrossFadeLength; }
            set
            {
                Settings.Default.fCrossFadeLength = value;
                Settings.Default.Save();
            }
        }

        public int IHopSize
        {
            get { return Settings.Default.iHopSize; }
            set
            {
                Settings.Default.iHopSize = value;
                Settings.Default.Save();
            }
        }

        public float FSampleVolumeWorkActiveVal { get => Settings.Default.fSampleVolumeWorkActiveVal; set { Settings.Default.fSampleVolumeWorkActiveVal = value; Settings.Default.Save(); } }
        public float FECOModelSafeLength { get => Settings.Default.fECOModelSafeLength; set { Settings.Default.fECOModelSafeLength = value; Settings.Default.Save(); } }
        public bool BRealTimeECO { get => Settings.Default.bRealTimeECO; set { Settings.Default.bRealTimeECO = value; Settings.Default.Save(); } }
        public float FPrefixLength { get => Settings.Default.fPrefixLength; set { Settings.Default.fPrefixLength = value; Settings.Default.Save(); } }
        public float FMaxSliceLength { get => Settings.Default.fMaxSliceLength; set { Settings.Default.fMaxSliceLength = value; Settings.Default.Save(); } }
        /// <summary>
        /// Like every setter here it saves on each assignment, so a value changed in many small
        /// steps is written once per step.
        /// </summary>
        public float FPitchChange { get => Settings.Default.fPitchChange; set { Settings.Default.fPitchChange = value; Settings.Default.Save(); } }
        public float FDenoiseLevel { get => Settings.Default.fDenoiseLevel; set { Settings.Default.fDenoiseLevel = value; Settings.Default.Save(); } }
        public bool BEnableDebug { get => Settings.Default.bEnableDebug; set { Settings.Default.bEnableDebug = value; Settings.Default.Save(); } }
        public bool BEnableSOLA { get => Settings.Default.bEnableSOLA; set { Settings.Default.bEnableSOLA = value; Settings.Default.Save(); } }
    }
}
