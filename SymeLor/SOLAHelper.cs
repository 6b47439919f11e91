/*
 * Finds the sample offset at which a following audio block best lines up with the start of the
 * block before it. GetShift takes a fixed-length window from the start of audioA and slides it
 * across audioB. It returns the offset with the largest raw dot product, as computed by Corr. The
 * window length in samples is set once at construction from the sample rate and the stored window
 * time, and the step in samples is set to 1.
 */
using SymeLor.Beans;
using SymeLor.Properties;
using SymeLor.Windows;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SymeLor
{
    /// <summary>
    /// SOLA 算法助手类，用于音频块拼接时的相位校准
    /// </summary>
    class SOLAHelper
    {
        /// <summary>SOLA 搜索步长（样本数）</summary>
        private int searchStepSampleSize;

        /// <summary>SOLA 搜索窗口长度（样本数）</summary>
        private int searchWindowSampleSize;

        /// <summary>采样率 Hz（赫兹）</summary>
        public int SampleRate { get => App.audioProcesserConfigBean.IDAWSampleRate; }

        /// <summary>SOLA 搜索步长</summary>
        public float SearchStepTime
        {
            // The time values are read from the application settings, and each set writes the new
            // value back and saves it at once.
            get => Settings.Default.SOLASearchStepTime;
            set
            {
                Settings.Default.SOLASearchStepTime = value;
                Settings.Default.Save();
            }
        }

        /// <summary>SOLA 搜索步长（样本数）</summary>
        public int SearchStepSampleSize { get => searchStepSampleSize; set => searchStepSampleSize = value; }

        /// <summary>SOLA 搜索窗口</summary>
        public float SearchWindowTime
        {
            get => Settings.Default.SOLASearchWindowTime;
            set
            {
                Settings.Default.SOLASearchWindowTime = value;
                Settings.Default.Save();
            }
        }

        /// <summary>SOLA 搜索窗口长度（样本数）</summary>
        public int SearchWindowSampleSize { get => searchWindowSampleSize; set => searchWindowSampleSize = value; }

        /// <summary>
        /// 构造函数，初始化 SOLA 助手
        /// </summary>
        public SOLAHelper()
        {
            SearchStepSampleSize = 1;
            // Computed only here: for example, 44100 Hz × 0.01 s gives 441 samples. Later changes
            // to SearchWindowTime or to the sample rate do not update it.
            SearchWindowSampleSize = (int)(SampleRate * SearchWindowTime);
        }

        /// <summary>
        /// 获取两个音频片段之间的 SOLA 偏移量
        /// </summary>
        /// <param name="audioA">基准音频片段（不动部分）</param>
        /// <param name="audioB">后续音频片段（需要校准的部分）</param>
        /// <returns>用于相位校准的样本偏移量</returns>
        public int GetShift(List<float> audioA, List<float> audioB)
        {
            // Copies the lists into arrays so the array overload can work with Array.Copy.
            float[] convertedAudioA = new float[audioA.Count];
            float[] convertedAudioB = new float[audioB.Count];

            for (int i = 0; i < audioA.Count; i++)
            {
                convertedAudioA[i] = audioA[i];
            }

            for (int i = 0; i < audioB.Count; i++)
            {
                convertedAudioB[i] = audioB[i];
            }
            return GetShift(convertedAudioA, convertedAudioB);
        }

        /// <summary>
        /// 计算两个音频数组之间的相关性偏移量
        /// </summary>
        /// <param name="audioA">基准音频</param>
        /// <param name="audioB">待校准音频</param>
        /// <returns>校准偏移量（样本数）</returns>
        public int GetShift(float[] audioA, float[] audioB)
        {
            // 第一步：提取音频A的搜索窗口
            float[] firstWindowAudioA = new float[searchWindowSampleSize];
            // audioA must hold at least the window length, or Array.Copy throws.
            Array.Copy(audioA, 0, firstWindowAudioA, 0, searchWindowSampleSize);

            // 第二步：计算遍历地址数组
            int traversingAddressArraySize = (audioB.Length - searchWindowSampleSize) / SearchStepSampleSize + 1;

            // One score per window position in audioB: 1000 samples with a 441-sample window and
            // step 1 give (1000 − 441) / 1 + 1 = 560 positions, for shifts 0 to 559.
            float[] corr = new float[traversingAddressArraySize];
            float[] tempWindowAudioB = new float[searchWindowSampleSize];

            for (int i = 0; i < traversingAddressArraySize; i++)
            {
                Array.Copy(audioB, i * SearchStepSampleSize, tempWindowAudioB, 0, searchWindowSampleSize);
                corr[i] = Corr(firstWindowAudioA, tempWindowAudioB);
            }

            // 第三步：寻找最佳偏移
            float maxCorr = float.MinValue;
            int maxCorrIndex = 0;
            for (int i = 0; i < traversingAddressArraySize; i++)
            {
                // The strict greater-than keeps the earliest offset on ties, and starting from
                // float.MinValue lets any finite score win.
                if (corr[i] > maxCorr)
                {
                    maxCorr = corr[i];
                    maxCorrIndex = i;
                }
            }
            // Turns the position index back into samples; with step 1 the two are equal.
            return maxCorrIndex * SearchStepSampleSize;
        }

        /// <summary>
        /// 计算两数组的内积
        /// </summary>
        /// <param name="x">第一个数组</param>
        /// <param name="y">第二个数组</param>
        /// <returns>内积结果</returns>
        private static float Corr(float[] x, float[] y)
        {
            // An unnormalized dot product over x's length, so y must be at least as long. Louder
            // segments of audioB score higher whatever their shape.
            float result = 0;
            for (int i = 0; i < x.Length; i++)
            {
                result += x[i] * y[i];
            }
            return result;
        }
    }
}
