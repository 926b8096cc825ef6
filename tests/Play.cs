using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state, as Unity does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the game from the Player start on a fresh data folder, driven by the same commands.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly string folder = Path.Combine(Path.GetTempPath(), "mine-test-" + Guid.NewGuid().ToString("N"));
    public Session session;

    public Play()
    {
        UnityEngine.Random.InitState(1);
        session = new Session(folder);
    }

    /// <summary>Runs command lines; a game exception, a host error or a button that is off fails the test.</summary>
    public string Run(params string[] lines)
    {
        string output = string.Join("", lines.Select(session.Run));
        Assert.DoesNotContain("exception:", output);
        Assert.DoesNotContain("error:", output);
        Assert.DoesNotContain("not interactable", output);
        return output;
    }

    /// <summary>Quits and starts again on the same data folder.</summary>
    public void Restart()
    {
        Run("quit");
        session = new Session(folder);
    }

    /// <summary>Quits, changes the save as an older run or a data folder edited by hand would leave it, and starts again.</summary>
    public void RestartWithEditedSave(Action<Database.Data> edit)
    {
        Run("quit");
        Database.Data data = Database.instance.GetData;
        edit(data);
        Database.instance.SetData(data);
        session = new Session(folder);
    }

    /// <summary>The test's own set-up: cash and super cash added to the main mine, which no button of the game does.</summary>
    public static void Give(double cash, int superCash = 0)
    {
        Controller.instance.SetCash(cash);
        Controller.instance.SetSuperCash(superCash);
    }

    /// <summary>The exact cash of the main mine, as the save takes it (labels round it).</summary>
    public static double SavedCash()
    {
        Controller.instance.SaveData();
        return Controller.instance.Data.cash;
    }

    /// <summary>The text of the active label at this path.</summary>
    public string Label(string path)
    {
        string line = session.Show().Split('\n').FirstOrDefault(l => l.StartsWith(path + ": "));
        return line?.Substring(path.Length + 2);
    }

    public static T Find<T>(int index = 0) where T : MonoBehaviour
    {
        return (T)Session.FindComponent(typeof(T).Name + "[" + index + "]");
    }

    public void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }
}
