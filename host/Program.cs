using System;
using System.IO;

/// <summary>
/// The start: builds the world (server stand-in, scenes, data folder), loads scene 0 and runs the
/// commands read from standard input, or from the file named as the argument, one a line.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        using (World world = new World(null, Console.Error))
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
