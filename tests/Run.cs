using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the program, as `dotnet run --project host` starts it, in a load context of its own:
/// the game's static state, the engine stand-in and the server stand-in start fresh for each test.
/// </summary>
public sealed class Run : IDisposable
{
    static readonly string Bin = Path.GetDirectoryName(typeof(Run).Assembly.Location);
    static readonly string[] Isolated = { "Host", "Game", "Stubs", "LitJson", "ICSharpCode.SharpZipLib" };

    sealed class Context : AssemblyLoadContext
    {
        public Context() : base(isCollectible: true) { }
        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(Bin, name.Name + ".dll");
            return Isolated.Contains(name.Name) && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    readonly Context context = new Context();
    readonly StringWriter log = new StringWriter();
    readonly dynamic world;

    /// <summary>What the start printed (scene 0 loaded).</summary>
    public string Started { get; }

    /// <param name="dataDir">The device's data folder, kept by the caller (null: a new one for this run).</param>
    /// <param name="ownAssets">The editors read and write a copy of the game's assets in the data folder.</param>
    public Run(string dataDir = null, bool ownAssets = false)
    {
        Type type = context.LoadFromAssemblyPath(Path.Combine(Bin, "Host.dll")).GetType("World");
        world = Activator.CreateInstance(type, new object[] { dataDir, TextWriter.Synchronized(log), ownAssets });
        Started = world.Started;
    }

    /// <summary>The game server stand-in of this run.</summary>
    public dynamic Server { get { return world.Server; } }

    /// <summary>What the server holds at a dotted path ("users.0.gold"), as JSON.</summary>
    public string Holds(string path = "") { return (string)world.Server.Dump(path); }

    /// <summary>How many times the server answered that call.</summary>
    public int Calls(string name)
    {
        int n = 0;
        foreach (string c in world.Server.Log) if (c == name) n++;
        return n;
    }

    /// <summary>Runs the command lines, as typed at the start, and returns what they printed.</summary>
    public string Do(params string[] lines)
    {
        StringWriter printed = new StringWriter();
        foreach (string line in lines) printed.Write((string)world.Exec(line));
        return printed.ToString();
    }

    /// <summary>From the title to the lobby's home page, as a player does it with no login on the device.</summary>
    public string ToLobby()
    {
        return Do("run 8", "call InitMode.Go", "click cancelButton", "run 5", "call InitPrefab.ComicClicked", "run 1");
    }

    /// <summary>Clicks through what the event player shows (a tutorial, a queued event), a line a click, until it closes.</summary>
    public void ClickThrough()
    {
        while (!Do("show EventMode2(Clone)").StartsWith("no active object"))
            Do("click EventMode2(Clone)", "run 0.1");
    }

    /// <summary>What Debug and the device stand-ins printed so far.</summary>
    public string Log { get { return log.ToString(); } }

    public void Dispose()
    {
        world.Dispose();
        context.Unload();
    }
}
