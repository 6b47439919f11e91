/*
 * Runs the background loop that turns queued input chunks into voice-converted output chunks. Each
 * pass takes the oldest job from the shared input list under its mutex and sends its samples to
 * the local inference server over HTTP as a 24-bit mono WAV. It then trims or pads the reply to
 * the input length. The reply is crossfaded, optionally with a SOLA shift, against the tail of the
 * previous reply, and quiet 0.1 s windows are zeroed. The result, minus a held-back tail, is
 * appended to the shared output list; a failed request yields silence of the input length.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace SymeLor
{
    internal class AudioThreadWorker
    {
        /// <summary>
        /// Project sample rate; it sets the WAV header rate, the sampleRate form field, the 0.1 s
        /// denoise window and the 120 s silent history.
        /// </summary>
        private float dProjectSampleRate;

        /// <summary>
        /// Shared with the thread that fills it; the worker always removes index 0, so jobs are
        /// served oldest first.
        /// </summary>
        private List<AudioProcesser.JOB_STRUCT> modelInputJobList;       //要处理的任务列表
        private Mutex modelInputJobListLock;                //任务列表线程锁

        /// <summary>
        /// Finished jobs are appended here under modelOutputJobListLock, in the order they were
        /// taken.
        /// </summary>
        private List<AudioProcesser.JOB_STRUCT> modelOutputJobList;      //处理好的任务列表
        private Mutex modelOutputJobListLock;               //任务列表线程锁

        /// <summary>
        /// Samples blended between consecutive chunks and also withheld from each chunk's output;
        /// in the crossfade branch it must not exceed the job's prefix length, or the pickup offset
        /// goes negative and GetRange throws.
        /// </summary>
        private int lCrossFadeLength;
        /// <summary>
        /// Needs at least twice lCrossFadeLength values, because HanningCrossfade reads both
        /// halves.
        /// </summary>
        private List<float> hanningWindow;

        /// <summary>
        /// Used only for the per-chunk inference request; a request over the timeout throws and is
        /// handled like any failure, producing silence.
        /// </summary>
        private HttpClient httpClient;

        /// <summary>
        /// Blends x1 out and x2 in over n = x1.Count samples as y[i] = x1[i]*w[i+n] + x2[i]*w[i],
        /// so x1 is weighted by the window's second half and x2 by its first. For n = 4, y[0] uses
        /// w[4] and w[0], y[3] uses w[7] and w[3]. x2 must have at least n samples and the window
        /// at least 2n.
        /// </summary>
        public static List<float> HanningCrossfade(List<float> x1, List<float> x2, List<float> hanningWindow)
        {
            int windowsize = x1.Count;
            List<float> y = new List<float>(windowsize);
            for (int i = 0; i < windowsize; i++)
            {
                y.Add(x1[i] * hanningWindow[i + windowsize] + x2[i] * hanningWindow[i]);
            }
            return y;
        }

        /// <summary>
        /// Keeps references to the lists and mutexes rather than copies, so this worker and the
        /// other threads share the same queues.
        /// </summary>
        public AudioThreadWorker(float dProjectSampleRate, List<AudioProcesser.JOB_STRUCT> modelInputJobList, Mutex modelInputJobListLock, List<AudioProcesser.JOB_STRUCT> modelOutputJobList, Mutex modelOutputJobListLock, int lCrossFadeLength, List<float> hanningWindow)
        {
            this.dProjectSampleRate = dProjectSampleRate;

            this.modelInputJobList = modelInputJobList;
            this.modelInputJobListLock = modelInputJobListLock;
            this.modelOutputJobList = modelOutputJobList;
            this.modelOutputJobListLock = modelOutputJobListLock;
            this.lCrossFadeLength = lCrossFadeLength;
            this.hanningWindow = hanningWindow;

            httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(5) // 设置超时时间为5秒
            };
        }

        /// <summary>
        /// Thread entry point. The exit flag is passed on by reference, so the loop re-reads the
        /// caller's variable each pass and stops after the current job once it is true.
        /// </summary>
        public static void RunWorker(AudioThreadWorker audioThreadWorker, ref bool bWorkerNeedExit, bool bEnableDebug)
        {
            audioThreadWorker.FuncDoVoiceTransferWorker(ref bWorkerNeedExit, ref bEnableDebug);
        }
        private SOLAHelper sOLAHelper = new SOLAHelper();

        /// <summary>
        /// Zeros each full window whose largest signed sample is below noiseMaxVolume, in place,
        /// and returns the same list. Only Count / windowSize windows are checked, so samples past
        /// the last full window are left alone and get no mask entry; windowSize must be positive.
        /// For 10000 samples and a 4410-sample window, two windows are checked and the last 1180
        /// samples are untouched.
        /// </summary>
        private List<float> WindowDeNoise(List<float> inputAudio, int windowSize, float noiseMaxVolume, List<int> noiseMaskList)
        {
            int windowNum = inputAudio.Count / windowSize;
            for (int j = 0; j < windowNum; j++)
            {
                List<float> subWindowSample = inputAudio.GetRange(j * windowSize, windowSize);
                // The peak is the maximum signed value, not the magnitude, so large negative
                // samples do not raise it.
                float maxA = float.MinValue;
                for (int i = 0; i < windowSize; i++)
                {
                    if (subWindowSample[i] > maxA)
                    {
                        maxA = subWindowSample[i];
                    }
                }

                for (int i = 0; i < windowSize; i++)
                {
                    if (maxA < noiseMaxVolume)
                    {
                        inputAudio[i + j*windowSize] = 0.0F;
                        noiseMaskList.Add(1);
                    }
                    else
                    {
                        noiseMaskList.Add(0);
                    }
                }
            }
            return inputAudio;
        }

        private void FuncDoVoiceTransferWorker(ref bool bWorkerNeedExit, ref bool bEnableDebug)
        {
            List<float> outputAudio = new List<float>();
            int DENOISE_WINDOW = 512;
            long chunkStartMs;
            long chunkEndMs;
            int lPrefixLength;
            List<float> modelInputSampleVector;
            AudioProcesser.JOB_STRUCT job = new AudioProcesser.JOB_STRUCT();
            bool bJobFetch;
            long chunkUseTimeMs;
            long lPickupLength;
            int lCrossFadeLength = this.lCrossFadeLength;

            // Starts as 120 s of silence so the first chunk fades in from zeros. Afterwards it
            // holds the whole previous reply, whose last lCrossFadeLength samples are the ones
            // withheld from that job's output.
            List<float> lastModelOutputSampleVector = new List<float>(new float[(int)(dProjectSampleRate * 120)]);
            // 0.1 s of samples, e.g. 4800 at 48000 Hz, used as the denoise window.
            int chunkSplitWindow = (int)(dProjectSampleRate * 0.1);
            while (!bWorkerNeedExit)
            {
                Thread.Sleep(10);
                // While no voice model is loaded, jobs stay queued; StopLocalServer clears this
                // flag, which pauses the worker.
                if (App.localServerManager.IsServerLoadModelA == false)
                {
                    continue;
                }
                bJobFetch = false;
                // Only the dequeue is locked; the slow HTTP work runs after release, so the
                // producer never waits on it.
                modelInputJobListLock.WaitOne();
                if (modelInputJobList.Count > 0)
                {
                    job = modelInputJobList[0];
                    modelInputJobList.RemoveAt(0);
                    bJobFetch = true;
                }
                modelInputJobListLock.ReleaseMutex();

                if (bJobFetch)
                {
                    chunkStartMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    lPrefixLength = job.lPrefixLength;
                    modelInputSampleVector = job.modelInputSampleVector;

                    // Where blending starts in the new reply: with a 4000-sample prefix and a
                    // 1000-sample crossfade, at sample 3000.
                    lPickupLength = lPrefixLength - lCrossFadeLength;

                    if (job.jobType == AudioProcesser.JOB_TYPE.JOB_NOOP)
                    {
                        //模型加载完毕任务执行需要的时间应该足够短 以至于能快速跳过以恢复模型输出
                        outputAudio = new List<float>(modelInputSampleVector);
                        for (int i = 0; i < outputAudio.Count; i++)
                        {
                            outputAudio[i] = 0.0f;
                        }
                    }
                    else
                    {
                        WaveFormat waveFormat = new WaveFormat((int)dProjectSampleRate, 24, 1);
                        MemoryStream outStream = new MemoryStream();
                        WaveFileWriter writer = new WaveFileWriter(outStream, waveFormat);
                        // 在此处循环调用你的INT24转换逻辑

                        foreach (float sample in modelInputSampleVector)
                        {
                            writer.WriteSample(sample);
                        }
                        // Flush brings the WAV header sizes up to date before the stream is
                        // rewound and sent.
                        writer.Flush();

                        string fPitchChange = (App.audioProcesserConfigBean.FPitchChange + App.modelManager.ModelPitchShift).ToString();
                        string sampleRate = dProjectSampleRate.ToString();
                        outStream.Seek(0, SeekOrigin.Begin);

                        // 创建 multipart/form-data POST 请求
                        var content = new MultipartFormDataContent
                        {
                           { new StreamContent(outStream), "\"sample\"", "\"sample.wav\"" },
                           { new StringContent(fPitchChange), "\"fPitchChange\"" },
                           { new StringContent(sampleRate), "\"sampleRate\"" }
                        };

                        bool bRespSuccess = false;
                        HttpResponseMessage response = null;
                        try
                        {
                            string url = SymeLor.Beans.AppConfig.LocalServerHOST + ":" + App.localServerManager.LocalServerPort + SymeLor.Beans.AppConfig.LocalServerAPIInfer;
                            // Blocks this thread until the reply arrives or the timeout throws;
                            // any exception leaves bRespSuccess false.
                            response = httpClient.PostAsync(url, content).GetAwaiter().GetResult();
                            bRespSuccess = response.IsSuccessStatusCode;
                        }
                        catch (Exception)
                        {
                        }
                        if (bRespSuccess)
                        {
                            var inputStream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
                            var copyStream = new WaveFileReader(inputStream);
                            // 从 copyStream 中读取音频数据
                            var newSampleProvider = copyStream.ToSampleProvider();
                            var bufferedWaveProvider = new BufferedWaveProvider(newSampleProvider.WaveFormat);
                            // The BufferedWaveProvider only sizes the array: buffer bytes divided
                            // by bytes per sample. The read loop stops when the reader is
                            // exhausted or the array is full, so a longer reply is cut to that
                            // many samples.
                            var buffer = new float[bufferedWaveProvider.BufferLength / (newSampleProvider.WaveFormat.BitsPerSample / 8)];
                            int samplesRead;
                            int totalSamplesRead = 0;
                            do
                            {
                                samplesRead = newSampleProvider.Read(buffer, totalSamplesRead, buffer.Length - totalSamplesRead);
                                totalSamplesRead += samplesRead;
                            } while (samplesRead > 0);
                            outputAudio = new List<float>(totalSamplesRead);
                            for (int i = 0; i < totalSamplesRead; i++)
                            {
                                outputAudio.Add(buffer[i]);
                            }
                            copyStream.Dispose();
                        }
                        else
                        {
                            // A new list: the old one is still the previous chunk's tail.
                            outputAudio = new List<float>();
                            for (long i=0; i < job.modelInputSampleVector.Count; i++)
                            {
                                outputAudio.Add(0);
                            }
                        }
                        response?.Dispose();
                        content.Dispose();
                    }
                    // A short reply is padded with zeros at the end, and a long one loses samples
                    // from the start, so its end stays aligned with the input's end. With 10000
                    // input and 10050 output samples, the first 50 are dropped.
                    if (outputAudio.Count < modelInputSampleVector.Count)
                    {
                        long lPadLength = modelInputSampleVector.Count - outputAudio.Count;
                        for (long i = 0; i < lPadLength; i++)
                        {
                            outputAudio.Add(0);
                        }
                    }
                    else if (outputAudio.Count > modelInputSampleVector.Count)
                    {
                        long lRedundantLength = outputAudio.Count - modelInputSampleVector.Count;
                        for (long i = 0; i < lRedundantLength; i++)
                        {
                            outputAudio.RemoveAt(0);
                        }
                    }
                    // Without the crossfade branch this is the same list as outputAudio, so
                    // WindowDeNoise also zeros samples in the next lastModelOutputSampleVector.
                    var prefixOutput = outputAudio;
                    if (lPrefixLength > DENOISE_WINDOW)
                    {
                        List<float> conv_input1 = lastModelOutputSampleVector.GetRange(lastModelOutputSampleVector.Count - lCrossFadeLength, lCrossFadeLength);
                        // From the pickup offset on: the first lCrossFadeLength samples overlap
                        // the previous tail, and the rest is new audio.
                        List<float> conv_input2 = outputAudio.GetRange((int)lPickupLength, outputAudio.Count - (int)lPickupLength);
                        List<float> conv0_prefix = conv_input2.GetRange(0, lCrossFadeLength);
                        List<float> pick_postfix = conv_input2.GetRange(lCrossFadeLength, conv_input2.Count- lCrossFadeLength);
                        if (App.audioProcesserConfigBean.BEnableSOLA)
                        {
                            // The shift moves both the fade region and the remainder right, so the
                            // result is nSOLAShift samples shorter. It must not exceed
                            // conv_input2.Count - lCrossFadeLength.
                            int nSOLAShift = sOLAHelper.GetShift(conv_input1, conv0_prefix);
                            conv0_prefix = conv_input2.GetRange(nSOLAShift, lCrossFadeLength);
                            pick_postfix = conv_input2.GetRange(lCrossFadeLength + nSOLAShift, conv_input2.Count - lCrossFadeLength - nSOLAShift);
                        }
                        // Length is conv_input2.Count minus any shift. With a 20000-sample reply,
                        // a 4000 prefix and a 1000 crossfade, that gives 17000, of which 16000 are
                        // handed on.
                        prefixOutput = HanningCrossfade(conv_input1, conv0_prefix, hanningWindow);
                        foreach (float data in pick_postfix)
                        {
                            prefixOutput.Add(data);
                        }
                    }

                    List<int> noiseMaskList = new List<int>(prefixOutput.Count);
                    // Quiet threshold is the active-volume setting times denoise level / 5: equal
                    // to it at level 5, zero at level 0.
                    prefixOutput = WindowDeNoise(prefixOutput, chunkSplitWindow, App.audioProcesserConfigBean.FSampleVolumeWorkActiveVal * App.audioProcesserConfigBean.FDenoiseLevel / 5, noiseMaskList);
                    int outputSize = prefixOutput.Count - lCrossFadeLength;
                    job.modelOutputSampleVector = prefixOutput.GetRange(0, outputSize);
                    job.lSuffixOverlap = lCrossFadeLength;
                    modelOutputJobListLock.WaitOne();
                    modelOutputJobList.Add(job);
                    modelOutputJobListLock.ReleaseMutex();
                    // The length-aligned reply, not the crossfaded result, is kept as the next
                    // fade source.
                    lastModelOutputSampleVector = outputAudio;
                    chunkEndMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    chunkUseTimeMs = chunkEndMs - chunkStartMs;
                    App.audioProcesser.chunkUseTimeMs = chunkUseTimeMs;
                    App.appMainWindow.UpdateChunkUseTimeText();
                }
            }
        }
    }
}
