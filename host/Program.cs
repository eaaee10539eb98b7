using System;
using System.IO;

/// <summary>
/// The start: builds the world (server stand-in, scenes, data folder), loads scene 0 and runs the
/// commands read from standard input, or from the file named as the argument, one a line.
/// `--data DIR` first: the device's data folder (Application.persistentDataPath), kept after the end.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string dataDir = args.Length > 1 && args[0] == "--data" ? Path.GetFullPath(args[1]) : null;
        int file = dataDir != null ? 2 : 0;
        TextReader input = args.Length > file ? new StreamReader(args[file]) : Console.In;
        using (World world = new World(dataDir, Console.Error))
        {
            Console.Write(world.Started);
            string line;
            while (!world.Quit && (line = input.ReadLine()) != null)
            {
                Console.Write(world.Exec(line));
                Console.Out.Flush();
            }
        }
        return 0;
    }
}
