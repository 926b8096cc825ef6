using System;
using System.IO;

/// <summary>
/// The start: runs the game from the Splash scene on a data folder (--data DIR, default ./save) and
/// reads one command a line from standard input until the input ends or the game quits.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string data = "save";
        for (int i = 0; i < args.Length - 1; i++)
            if (args[i] == "--data")
                data = args[i + 1];

        Session session = new Session(Path.GetFullPath(data));
        string line;
        while (!session.Ended && (line = Console.ReadLine()) != null)
            Console.Out.Write(session.Run(line));

        if (!session.Ended)
            Console.Out.Write(session.Run("quit"));

        return 0;
    }
}
