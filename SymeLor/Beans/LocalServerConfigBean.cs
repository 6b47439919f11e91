/*
 * Holds four integers describing the local server's HuBert dimension and its sample rates. All
 * four are 0 until set, either one by one or together through FakeValue. Unlike the settings
 * beans, these values live only in the instance and are not persisted.
 */
using System.Windows;

namespace SymeLor.Beans
{
    class LocalServerConfigBean
    {
        
        private int iHubertDim;
        private int iHubertInputSampleRate;
        private int iModelAOutputSampleRate;
        private int iFinalOutSampleRate;

        public int IHubertDim
        {
            get { return iHubertDim;}
            set
            {
                iHubertDim = value;
            }
        }

        public int IHubertInputSampleRate
        {
            get { return iHubertInputSampleRate; }
            set
            {
                iHubertInputSampleRate = value;
            }
        }

        public int IModelAOutputSampleRate
        {
            get { return iModelAOutputSampleRate; }
            set
            {
                iModelAOutputSampleRate = value;
            }
        }

        public int IFinalOutSampleRate
        {
            get { return iFinalOutSampleRate; }
            set
            {
                iFinalOutSampleRate = value;
            }
        }

        /// <summary>
        /// Overwrites all four properties with fixed values: dimension 512, HuBert input rate
        /// 16000, and both output rates 44100.
        /// </summary>
        public void FakeValue()
        {
            IHubertDim = 512;
            IHubertInputSampleRate = 16000;
            IModelAOutputSampleRate = 44100;
            IFinalOutSampleRate = 44100;
        }

    }
}
