/*
 * Runs a real-time voice-changing pipeline between the audio callback and a background
 * AudioThreadWorker. ProcessBlock collects input samples into slices. AddInputJob wraps each slice
 * with the preceding prefix samples into a job and puts it on a mutex-guarded input list. The
 * worker fills jobs on the output list, and TakeOutputJob moves them one by one into
 * outputSampleBuffer for copying. PrepareToPlay must run first, because it sizes every length from
 * the config, creates both lists and locks, and starts the worker. ReleaseResources stops the
 * worker and empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SymeLor
{
    /// <summary>
    /// 实时变声管线: ASIO 线程把输入切成带前缀的任务交给 AudioThreadWorker，再从输出任务列表
    /// 取回变声后的音频填满输出缓冲区，自身从不等待推理服务器。
    /// </summary>
    public class AudioProcesser
    {
        /// <summary>
        /// JOB_NOOP jobs carry no server call, so silence and underrun cushions travel through the
        /// same output list as real results.
        /// </summary>
        public enum JOB_TYPE
        {
            JOB_NOOP,   // 不调用服务器，工作线程输出静音
            JOB_WORK    // 发送到本地推理服务器
        }

        public struct JOB_STRUCT
        {
            public JOB_TYPE jobType;
            public int lPrefixLength;                   // 切片前面的前缀样本数
            public List<float> modelInputSampleVector;  // 前缀 + 切片
            public List<float> modelOutputSampleVector; // 工作线程填入的输出
            public int lSuffixOverlap;                  // 工作线程留给下一块交叉淡化的样本数
        }

        /// <summary>
        /// Public, so the worker side can record it; TakeOutputJob adds it to the latency figure.
        /// </summary>
        public long chunkUseTimeMs;     // 工作线程处理一个切片的耗时 ms
        public float fAllUseTime;       // 整体延迟 ms

        private int iSampleRate;
        /// <summary>
        /// All lengths below are in samples and, except lECOSafeLength, are whole multiples of the
        /// configured hop size.
        /// </summary>
        private int lCrossFadeLength;
        private int lPrefixLength;
        private int lSliceLength;
        private int lSafeZoneLength;
        private int lECOSafeLength;
        private List<float> hanningWindow;

        /// <summary>
        /// This list never holds more than two jobs, because AddInputJob clears it whenever it
        /// already has more than one.
        /// </summary>
        private List<JOB_STRUCT> modelInputJobList;     //要处理的任务列表
        private Mutex modelInputJobListLock;            //任务列表线程锁
        private List<JOB_STRUCT> modelOutputJobList;    //处理好的任务列表
        private Mutex modelOutputJobListLock;           //任务列表线程锁

        private List<float> inputSliceBuffer = new List<float>();      // 当前切片
        private List<float> inputHistoryBuffer = new List<float>();    // 最近 prefix 个输入样本
        private List<float> outputSampleBuffer = new List<float>();    // 当前输出任务的样本
        private int outputReadIndex;
        /// <summary>
        /// Capped at lECOSafeLength, so it cannot overflow during long stretches of silence.
        /// </summary>
        private int lSamplesSinceActive;    // 距上一个达到激活音量的样本的样本数

        private bool bWorkerNeedExit = true;
        private Thread workerThread;

        /// <summary>
        /// 汉宁窗 w[i] = 0.5·(1 − cos(2πi/(n−1)))，AudioThreadWorker.HanningCrossfade 用 2 × 交叉淡化长度的窗
        /// </summary>
        public static List<float> Hanning(int n)
        {
            List<float> window = new List<float>(n);
            for (int i = 0; i < n; i++)
            {
                window.Add((float)(0.5 * (1 - Math.Cos(2 * Math.PI * i / (n - 1)))));
            }
            return window;
        }

        // 秒转样本数，向上取整到整数个 hop
        private int HopAlignedLength(float seconds, int hopSize)
        {
            // Example: 0.5 s at 44100 Hz with hop 512 gives 22050 / 512 = 43.07, which rounds up
            // to 44 hops, or 22528 samples.
            return (int)Math.Ceiling(seconds * iSampleRate / hopSize) * hopSize;
        }

        public void PrepareToPlay()
        {
            // 重复启动时先结束上一个工作线程，始终最多一个
            if (workerThread != null)
            {
                ReleaseResources();
            }
            iSampleRate = App.audioProcesserConfigBean.IDAWSampleRate;
            int hopSize = App.audioProcesserConfigBean.IHopSize;
            lCrossFadeLength = HopAlignedLength(App.audioProcesserConfigBean.FCrossFadeLength, hopSize);
            // 工作线程从 prefix − crossfade 处开始交叉淡化，所以前缀至少是交叉淡化长度
            lPrefixLength = Math.Max(HopAlignedLength(App.audioProcesserConfigBean.FPrefixLength, hopSize), lCrossFadeLength);
            lSliceLength = HopAlignedLength(App.audioProcesserConfigBean.FMaxSliceLength, hopSize);
            lSafeZoneLength = HopAlignedLength(App.audioProcesserConfigBean.FSafeZoneLength, hopSize);
            // Truncated rather than hop-aligned.
            lECOSafeLength = (int)(App.audioProcesserConfigBean.FECOModelSafeLength * iSampleRate);
            hanningWindow = Hanning(2 * lCrossFadeLength);

            modelInputJobList = new List<JOB_STRUCT>();
            modelInputJobListLock = new Mutex();
            modelOutputJobList = new List<JOB_STRUCT>();
            modelOutputJobListLock = new Mutex();

            inputSliceBuffer.Clear();
            // Filled with zeros, so the first job's prefix is silence.
            inputHistoryBuffer = new List<float>(new float[lPrefixLength]);
            outputSampleBuffer.Clear();
            outputReadIndex = 0;
            // Starts counted as inactive, so with ECO on, jobs are NOOP until a loud enough sample
            // arrives.
            lSamplesSinceActive = lECOSafeLength;

            // Must be false before the thread starts. The lambda passes this field by ref, so when
            // ReleaseResources sets it to true, the running worker sees the change.
            bWorkerNeedExit = false;
            AudioThreadWorker audioThreadWorker = new AudioThreadWorker(iSampleRate, modelInputJobList, modelInputJobListLock, modelOutputJobList, modelOutputJobListLock, lCrossFadeLength, hanningWindow);
            bool bEnableDebug = App.audioProcesserConfigBean.BEnableDebug;
            workerThread = new Thread(() => AudioThreadWorker.RunWorker(audioThreadWorker, ref bWorkerNeedExit, bEnableDebug));
            // A background thread does not keep the process alive on exit.
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        /// <summary>
        /// Call only after PrepareToPlay, because the mutexes are created there. The thread is
        /// joined before the lists are cleared, so the worker is no longer using them.
        /// </summary>
        public void ReleaseResources()
        {
            bWorkerNeedExit = true;
            workerThread?.Join();
            workerThread = null;

            modelInputJobListLock.WaitOne();
            modelInputJobList.Clear();
            modelInputJobListLock.ReleaseMutex();
            modelOutputJobListLock.WaitOne();
            modelOutputJobList.Clear();
            modelOutputJobListLock.ReleaseMutex();
        }

        /// <summary>
        /// 在 ASIO 线程上处理一个单声道块，output 总是被填满
        /// </summary>
        public void ProcessBlock(float[] input, float[] output)
        {
            // 输入: 攒满一个切片就生成一个任务
            float fActiveVal = App.audioProcesserConfigBean.FSampleVolumeWorkActiveVal;
            // Example: with a 22528-sample slice and 512-sample blocks, a job is queued every 44
            // blocks.
            for (int i = 0; i < input.Length; i++)
            {
                if (Math.Abs(input[i]) >= fActiveVal)
                {
                    lSamplesSinceActive = 0;
                }
                else if (lSamplesSinceActive < lECOSafeLength)
                {
                    lSamplesSinceActive++;
                }
                inputSliceBuffer.Add(input[i]);
                // AddInputJob clears the slice, so the count goes back to zero and the equality
                // check fires once per slice.
                if (inputSliceBuffer.Count == lSliceLength)
                {
                    AddInputJob();
                }
            }

            // 输出: 从当前输出任务复制，用完再取下一个
            int written = 0;
            while (written < output.Length)
            {
                // The current buffer is used up. Fetch the next job; an empty job just loops
                // through here again.
                if (outputReadIndex >= outputSampleBuffer.Count)
                {
                    if (!TakeOutputJob())
                    {
                        // 没有输出了: 补零，并放一段安全区长度的静音防止下一次欠载
                        Array.Clear(output, written, output.Length - written);
                        // The cushion is queued after this block's zeros. Later blocks play
                        // lSafeZoneLength samples of silence before real output, which gives the
                        // worker time to catch up.
                        JOB_STRUCT cushionJob = new JOB_STRUCT();
                        cushionJob.jobType = JOB_TYPE.JOB_NOOP;
                        cushionJob.modelOutputSampleVector = new List<float>(new float[lSafeZoneLength]);
                        modelOutputJobListLock.WaitOne();
                        modelOutputJobList.Add(cushionJob);
                        modelOutputJobListLock.ReleaseMutex();
                        return;
                    }
                    continue;
                }
                // Copies whichever is smaller: the room left in output or the samples left in the
                // current job, so one block can span several jobs.
                int copyLength = Math.Min(output.Length - written, outputSampleBuffer.Count - outputReadIndex);
                outputSampleBuffer.CopyTo(outputReadIndex, output, written, copyLength);
                outputReadIndex += copyLength;
                written += copyLength;
            }
        }

        private void AddInputJob()
        {
            JOB_STRUCT job = new JOB_STRUCT();
            job.lPrefixLength = lPrefixLength;
            job.modelInputSampleVector = new List<float>(inputHistoryBuffer);
            // The input is lPrefixLength + lSliceLength samples long, and the job records where
            // the slice starts.
            job.modelInputSampleVector.AddRange(inputSliceBuffer);
            // 模型未加载，或实时节能开启且最近一段时间没有声音，则输出静音
            bool bSilent = App.audioProcesserConfigBean.BRealTimeECO && lSamplesSinceActive >= lECOSafeLength;
            job.jobType = (!App.localServerManager.IsServerLoadModelA || bSilent) ? JOB_TYPE.JOB_NOOP : JOB_TYPE.JOB_WORK;

            inputHistoryBuffer.AddRange(inputSliceBuffer);
            // This trims the front by exactly the slice length, so the history always keeps the
            // newest lPrefixLength samples, even when the slice is shorter than the prefix.
            inputHistoryBuffer.RemoveRange(0, inputHistoryBuffer.Count - lPrefixLength);
            inputSliceBuffer.Clear();

            modelInputJobListLock.WaitOne();
            // 服务器慢或仍在加载时丢弃积压的任务，避免延迟累积
            if (modelInputJobList.Count > 1)
            {
                modelInputJobList.Clear();
            }
            modelInputJobList.Add(job);
            modelInputJobListLock.ReleaseMutex();
        }

        private bool TakeOutputJob()
        {
            bool bJobFetch = false;
            int lWaitingLength = 0;
            JOB_STRUCT job = new JOB_STRUCT();
            modelOutputJobListLock.WaitOne();
            if (modelOutputJobList.Count > 0)
            {
                job = modelOutputJobList[0];
                modelOutputJobList.RemoveAt(0);
                bJobFetch = true;
                // Adds up the samples still queued behind the taken job, for the latency estimate.
                foreach (JOB_STRUCT waitingJob in modelOutputJobList)
                {
                    lWaitingLength += waitingJob.modelOutputSampleVector.Count;
                }
            }
            modelOutputJobListLock.ReleaseMutex();
            if (!bJobFetch)
            {
                return false;
            }
            outputSampleBuffer = job.modelOutputSampleVector;
            outputReadIndex = 0;
            lWaitingLength += outputSampleBuffer.Count;
            // 整体延迟 = 一个切片 + 等待输出的样本 + 工作线程留下的交叉淡化 + 处理耗时
            fAllUseTime = (float)(lSliceLength + lWaitingLength + lCrossFadeLength) * 1000 / iSampleRate + chunkUseTimeMs;
            App.appMainWindow.UpdateLatencyText();
            return true;
        }
    }
}
