/*
 * Opens an ASIO device and handles each buffer it delivers. The first recorded channel is
 * converted to floats and its peak level is published. The block is then run through the audio
 * processor, or passed straight through when voice change is off, and written back to every output
 * channel. Device and channel choices live in the application settings and are saved on every
 * assignment. StartPipeline prepares the processor before opening the device.
 */
using NAudio.Wave;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SymeLor
{
    public class DeviceManager
    {

        /// <summary>
        /// Read from configuration once, when the instance is created; later changes need the
        /// SampleRate setter.
        /// </summary>
        private int sampleRate = App.audioProcesserConfigBean.IDAWSampleRate;

        private AudioProcesser audioProcesser;
        private float volume;

        private AsioOut asioOut;
        private bool bStart;

        private BufferedWaveProvider bufferedWaveProvider;

        public DeviceManager()
        {
            
        }

        public AsioOut AsioOut { get => asioOut; set => asioOut = value; }
        public bool BStart { get => bStart; set => bStart = value; }
        public int SampleRate { get => sampleRate; set => sampleRate = value; }
        /// <summary>
        /// Each settings-backed setter saves the settings file immediately, so every assignment
        /// persists across runs.
        /// </summary>
        public int AsioSelectInputChanelIndex
        {
            get => Properties.Settings.Default.asioSelectInputChanelIndex;
            set
            {
                Properties.Settings.Default.asioSelectInputChanelIndex = value;
                Properties.Settings.Default.Save();
            }
        }

        public int AsioSelectOutputChanelIndex
        {
            get => Properties.Settings.Default.asioSelectOutputChanelIndex;
            set
            {
                Properties.Settings.Default.asioSelectOutputChanelIndex = value;
                Properties.Settings.Default.Save();
            }
        }

        public int SelectDeviceIndex
        {
            get => Properties.Settings.Default.selectDeviceIndex;
            set
            {
                Properties.Settings.Default.selectDeviceIndex = value;
                Properties.Settings.Default.Save();
            }
        }

        public string SelectASIODeviceName
        {
            get => Properties.Settings.Default.selectASIODeviceName;
            set
            {
                Properties.Settings.Default.selectASIODeviceName = value;
                Properties.Settings.Default.Save();
            }
        }

        public BufferedWaveProvider BufferedWaveProvider { get => bufferedWaveProvider; set => bufferedWaveProvider = value; }
        public AudioProcesser AudioProcesser { get => audioProcesser; set => audioProcesser = value; }
        public string SelectInputChanelName
        {
            get => Properties.Settings.Default.selectInputChanelsName;
            set
            {
                Properties.Settings.Default.selectInputChanelsName = value;
                Properties.Settings.Default.Save();
            }
        }
        public string SelectOutputChanelName
        {
            get => Properties.Settings.Default.selectOutputChanelsName; 
            set
            {
                Properties.Settings.Default.selectOutputChanelsName = value;
                Properties.Settings.Default.Save();
            }
        }
        public float Volume { get => volume; set => volume = value; }

        /// <summary>
        /// The input offset selects the first recorded device channel and the output offset the
        /// first played one; StopASIODevice must only follow this.
        /// </summary>
        public void StartASIODevice()
        {
            asioOut = new AsioOut(SelectASIODeviceName);
            asioOut.InputChannelOffset = AsioSelectInputChanelIndex;

            // 创建输出缓冲区
            // With a provider, InitRecordAndPlayback takes the rate from its format, so the format
            // carries the configured rate.
            bufferedWaveProvider = new BufferedWaveProvider(new WaveFormat(SampleRate, 2)); // 设置合适的格式

            // 设置输出通道的偏移量
            asioOut.ChannelOffset = AsioSelectOutputChanelIndex;

            // 初始化输入输出通道
            asioOut.InitRecordAndPlayback(bufferedWaveProvider, 2, SampleRate); // 假设使用2个通道
            // All processing happens in this callback, which fills the output buffers itself.
            asioOut.AudioAvailable += OnAsioOutAudioAvailable;

            asioOut.Play();
            BStart = true;
        }

        public void StopASIODevice()
        {
            // With asioOut already null this throws NullReferenceException, so a second stop
            // without a start fails.
            asioOut.Stop();
            asioOut.Dispose();
            asioOut = null;
            BStart = false;
        }
        
        public void StartPipeline()
        {
            // Prepared first so the first device callback finds the processor ready.
            this.AudioProcesser.PrepareToPlay();
            StartASIODevice();
        }
        /// <summary>
        /// The device stops first so no callback can reach the processor once it is released.
        /// </summary>
        public void StopPipeline()
        {
            StopASIODevice();
            this.AudioProcesser.ReleaseResources();
        }
        /// <summary>
        /// Called by the driver for every buffer. Only InputBuffers[0] is read, so processing is
        /// mono, and the same block is copied to every output buffer.
        /// </summary>
        private void OnAsioOutAudioAvailable(object sender, AsioAudioAvailableEventArgs e)
        {

            int bufferSize = e.SamplesPerBuffer;
            // Bytes per sample; Float32LSB keeps the default 4, and any other type throws before
            // anything is copied.
            int typeSize = 4;
            switch (e.AsioSampleType)
            {
                case NAudio.Wave.Asio.AsioSampleType.Int32LSB:
                    typeSize = 4;
                    break;
                case NAudio.Wave.Asio.AsioSampleType.Int16LSB:
                    typeSize = 2;
                    break;
                case NAudio.Wave.Asio.AsioSampleType.Float32LSB:
                    break;
                default:
                    throw new NotImplementedException(string.Format("ASIO Sample Type {0} not supported", e.AsioSampleType));
            }
            var buffer = new byte[bufferSize * typeSize];
            Marshal.Copy(e.InputBuffers[0], buffer, 0, bufferSize * typeSize);
            var data = new float[bufferSize];
            float[] outputAudio = new float[bufferSize];
            switch (e.AsioSampleType)
            {
                case NAudio.Wave.Asio.AsioSampleType.Int32LSB:
                    typeSize = 4;
                    for (int i = 0; i < bufferSize; i++)
                    {
                        // Dividing by 2^31 maps int.MinValue to exactly -1 and int.MaxValue to
                        // just under 1.
                        data[i] = BitConverter.ToInt32(buffer, i * typeSize) / 2147483648f;
                    }
                    break;
                case NAudio.Wave.Asio.AsioSampleType.Int16LSB:
                    typeSize = 2;
                    for (int i = 0; i < bufferSize; i++)
                    {
                        // Dividing by 32767 maps -32768 slightly below -1.
                        data[i] = BitConverter.ToInt16(buffer, i * typeSize) / 32767f;
                    }
                    break;
                case NAudio.Wave.Asio.AsioSampleType.Float32LSB:

                    Buffer.BlockCopy(buffer, 0, data, 0, buffer.Length);
                    break;
            }
            // Peak magnitude floored at 0.001, so the level bottoms out at -60 dB on silence
            // instead of negative infinity. A peak of 0.1 gives -20 dB; full scale gives 0 dB.
            float workingMaxVal = 0.001F;
            for (int i = 0; i < data.Length; i++)
            {
                if (Math.Abs(data[i]) > workingMaxVal)
                    workingMaxVal = Math.Abs(data[i]);
            }
            Volume = (float)(20 * Math.Log10(workingMaxVal));
            App.appMainWindow.UpdateVolumeBar();
            if (App.NoVoiceChange)
            {
                outputAudio = data;
            }
            else
            {
                AudioProcesser.ProcessBlock(data, outputAudio);
            }
            var outTypes = new byte[bufferSize * typeSize];
            switch (e.AsioSampleType)
            {
                case NAudio.Wave.Asio.AsioSampleType.Int32LSB:
                    for (int i = 0; i < bufferSize; i++)
                    {
                        // Scaled in double and clamped to the int range before the cast, so 1.0
                        // becomes int.MaxValue instead of overflowing.
                        Buffer.BlockCopy(BitConverter.GetBytes((int)Math.Max(int.MinValue, Math.Min(int.MaxValue, outputAudio[i] * 2147483648.0))), 0, outTypes, i * typeSize, typeSize);
                    }
                    break;
                case NAudio.Wave.Asio.AsioSampleType.Int16LSB:
                    for (int i = 0; i < bufferSize; i++)
                    {
                        Buffer.BlockCopy(BitConverter.GetBytes((Int16)Math.Max(Int16.MinValue, Math.Min(Int16.MaxValue, outputAudio[i] * 32767f))), 0, outTypes, i * typeSize, typeSize);
                    }
                    break;
                case NAudio.Wave.Asio.AsioSampleType.Float32LSB:

                    Buffer.BlockCopy(outputAudio, 0, outTypes, 0, outTypes.Length);
                    break;
            }
            for (int i = 0; i < e.OutputBuffers.Length; i++)
            {
                Marshal.Copy(outTypes, 0, e.OutputBuffers[i], outTypes.Length);
            }
            // Marks the outputs as filled here, so NAudio does not fill them from
            // bufferedWaveProvider afterwards.
            e.WrittenToOutputBuffers = true;
        }
    }
}
