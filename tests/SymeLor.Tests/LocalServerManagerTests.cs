/*
 * Checks that StopLocalServer clears every start and load flag and resets the loaded voice model
 * index, so the next start reloads from scratch.
 */
using Xunit;

namespace SymeLor.Tests
{
    public class LocalServerManagerTests
    {
        [Fact]
        public void StopLocalServerMakesTheNextStartLoadEverythingAgain()
        {
            LocalServerManager manager = new LocalServerManager();
            manager.IsServerStart = true;
            manager.IsServerinit = true;
            manager.IsServerLoadHubert = true;
            manager.IsServerLoadModelA = true;
            // Each flag is set to a non-default value so the asserts can show that the reset
            // actually happened.
            manager.LoadedVoiceModelIndex = 2;

            manager.StopLocalServer();

            Assert.False(manager.IsServerStart);
            Assert.False(manager.IsServerinit);
            Assert.False(manager.IsServerLoadHubert);
            Assert.False(manager.IsServerLoadModelA);
            Assert.Equal(-1, manager.LoadedVoiceModelIndex);
        }
    }
}
