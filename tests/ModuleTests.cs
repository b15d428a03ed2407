/*
 * Tests module startup and unload, which change static state shared by the whole process, so the
 * collection turns off parallel runs for these tests. Each test that unloads the module loads it
 * again in a finally block, so that later tests find it loaded.
 */
using System;
using CrtSupport;
using Xunit;

[CollectionDefinition("Module state", DisableParallelization = true)]
public class ModuleStateCollection
{
}

[Collection("Module state")]
public unsafe class ModuleTests
{
    /// <summary>
    /// Counts how many exit entries ran; the test that uses it sets it to zero first.
    /// </summary>
    private static int exitRuns;

    private static void CountExit()
    {
        exitRuns++;
    }

    // Loads the module again after a test unloaded it, as the start does.
    private static void Reload()
    {
        // This lets a later unload run again, since the test below shows that a repeated unload
        // otherwise runs nothing.
        Module1.ResetUnloadStarted();
        LanguageSupport support;
        Module1.InitializeSupportHandle(&support);
        try
        {
            Module1.LoadLanguageSupport(&support);
        }
        finally
        {
            // The support handle is freed even when loading throws.
            Module1.FreeSupportHandle(&support);
        }
    }

    [Fact]
    public void StartLoadsTheModuleAndUnloadRunsTheExitEntriesOnce()
    {
        Assert.True(Module1.IsStartupComplete());
        exitRuns = 0;
        // More entries than the list first holds, so it has to grow.
        for (int i = 0; i < 40; i++)
            Module1._atexit_m(&CountExit);
        try
        {
            Module1.OnModuleUnload(null, EventArgs.Empty);
            // The second unload runs no entry again, so the count stays at 40.
            Module1.OnModuleUnload(null, EventArgs.Empty);
            Assert.Equal(40, exitRuns);
        }
        finally
        {
            Reload();
        }
    }

    [Fact]
    public void NestedCriticalSectionsKeepOneLockUntilTheLastEnd()
    {
        // Unloading ends the sections that the module's own exit lists hold open.
        Module1.OnModuleUnload(null, EventArgs.Empty);
        try
        {
            Assert.False(Module1.TryMonitorEnter());
            Assert.True(Module1.EnsureStoredAndCheck());
            object outer = Module1.GetStoredValue();
            Module1.BeginCriticalSection();
            // A nested section reuses the stored object instead of replacing it.
            Assert.Same(outer, Module1.GetStoredValue());
            Module1.EndCriticalSection();
            // Once the nested section ends, the monitor can be entered and left, and after the
            // scope ends below it can no longer be entered.
            Assert.True(Module1.TryMonitorEnter());
            Assert.True(Module1.TryMonitorExit());
            Module1.EndCriticalSectionScope();
            Assert.False(Module1.TryMonitorEnter());
        }
        finally
        {
            Reload();
        }
    }
}
