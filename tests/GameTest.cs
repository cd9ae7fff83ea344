using System;
using System.IO;
using ByteDance.Union;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The engine stand-in is one static world: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the host's scene afresh, with empty saved progress, and records what the game logs.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    protected readonly string prefs = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".prefs");

    protected GameTest()
    {
        Console.SetOut(log);
        LightGameSDK.testLoadError = 0;
        IAPButton.testPaysNext = false;
        Application.systemLanguage = SystemLanguage.English;
        Engine.lastError = null;
        Host.Start(prefs);
    }

    /// <summary>What the game logged since the test began.</summary>
    protected string Log => log.ToString();

    /// <summary>Runs host commands, one a line.</summary>
    protected string Run(params string[] commands) => Host.Run(string.Join("\n", commands));

    protected static Game Game => Host.Game;

    /// <summary>Restarts the scene on the same saved progress, as a second start of the game would.</summary>
    protected void Restart()
    {
        Host.Start(prefs);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        File.Delete(prefs);
        Assert.Null(Engine.lastError);
    }
}
