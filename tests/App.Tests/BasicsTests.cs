/*
 * Checks that the job runner runs one job at a time and gives the next job a fresh id, and that
 * the machine id comes back the same on each call as 43 URL-safe characters.
 */
using App.Async;
using AlriLin.Licensing;

namespace App.Tests;

public class BasicsTests
{
    [Fact]
    public async Task JobRunner_RunsOneJobAndRefusesASecondWhileItRuns()
    {
        var runner = new JobRunner();
        var release = new TaskCompletionSource<object>();
        var id = runner.StartJob(async progress => { progress(1.4, "half"); return await release.Task; });

        Assert.False(string.IsNullOrEmpty(id));
        Assert.True(runner.IsRunning);
        Assert.Throws<InvalidOperationException>(() => runner.StartJob(_ => Task.FromResult<object>(null)));

        release.SetResult("done");
        // Polls for up to 100 × 20 ms, about two seconds, because IsRunning may clear only some
        // time after the released job's task finishes.
        for (int i = 0; i < 100 && runner.IsRunning; i++) await Task.Delay(20);
        Assert.False(runner.IsRunning);
        Assert.NotEqual(id, runner.StartJob(_ => Task.FromResult<object>(null)));
    }

    [Fact]
    public void MachineId_IsStableAndUrlSafe()
    {
        var id = MachineFingerprint.GetMachineId();
        Assert.Equal(id, MachineFingerprint.GetMachineId());
        Assert.Equal(43, id.Length);
        Assert.Matches("^[A-Za-z0-9_-]+$", id);
    }
}
