/*
 * Crossfades a constant 1.0 tail into a constant −1.0 chunk using the window of length 2n that
 * AudioProcesser uses. It checks that the result keeps length n, starts at the tail value, ends at
 * the chunk value and never rises in between.
 */
using System.Collections.Generic;
using Xunit;

namespace SymeLor.Tests
{
    public class AudioThreadWorkerTests
    {
        [Fact]
        public void HanningCrossfadeFadesPreviousTailOutAndNewChunkIn()
        {
            int n = 2048;
            List<float> previousTail = new List<float>(new float[n]);
            List<float> newChunk = new List<float>(new float[n]);
            for (int i = 0; i < n; i++)
            {
                previousTail[i] = 1.0f;
                newChunk[i] = -1.0f;
            }

            List<float> y = AudioThreadWorker.HanningCrossfade(previousTail, newChunk, AudioProcesser.Hanning(2 * n));

            Assert.Equal(n, y.Count);
            Assert.Equal(1.0f, y[0], 3);
            Assert.Equal(-1.0f, y[n - 1], 3);
            for (int i = 1; i < n; i++)
            {
                Assert.True(y[i] <= y[i - 1], "blend rises at " + i);
            }
            // At the midpoint the two weights are equal, so 1 and −1 cancel to about zero.
            Assert.Equal(0.0f, y[n / 2], 2);
        }
    }
}
