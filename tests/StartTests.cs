/*
 * Runs the README's first launch through Program.Main with scripted standard input and checks the
 * screen dump printed by the second show, after one shaft is bought and has mined for 15 seconds.
 */
using System;
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstLaunchScriptBuysTheFirstShaftAndMinesItsFirstLoad()
    {
        // A fresh folder per run, so no saved game from another run is loaded.
        string folder = Path.Combine(Path.GetTempPath(), "mine-start-" + Guid.NewGuid().ToString("N"));
        // Console streams are kept so the finally block can restore them even if Main throws.
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        StringWriter printed = new StringWriter();
        try
        {
            // The README's first launch, read from standard input.
            Console.SetIn(new StringReader("show\ntap Controller.UnlockMineShaftWithCash\ntap MineShaft.StartMining\nwait 15\nshow\n"));
            Console.SetOut(printed);
            Assert.Equal(0, Program.Main(new[] { "--data", folder }));
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
            UnityEngine.Engine.Reset();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        // Splitting on the scene header gives the text before the first show, then each show's
        // output, so index 2 is the second show; cash 90 is the starting 100 less the 10 the shaft
        // cost.
        string afterMining = printed.ToString().Split("scene: ")[2];
        Assert.StartsWith("Game\n", afterMining);
        Assert.Contains("Graphic/mainScreen.cash: 90\n", afterMining);
        Assert.Contains("Controller/barrier/unlockPriceLabel: 100\n", afterMining);
        Assert.Contains("MineShaft(Clone)/cashLabel: 20\n", afterMining);
        Assert.DoesNotContain("exception:", printed.ToString());
    }
}
