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

    public Run()
    {
        Type type = context.LoadFromAssemblyPath(Path.Combine(Bin, "Host.dll")).GetType("World");
        world = Activator.CreateInstance(type, new object[] { null, TextWriter.Synchronized(log) });
        Started = world.Started;
    }

    /// <summary>Runs the command lines, as typed at the start, and returns what they printed.</summary>
    public string Do(params string[] lines)
    {
        StringWriter printed = new StringWriter();
        foreach (string line in lines) printed.Write((string)world.Exec(line));
        return printed.ToString();
    }

    /// <summary>What Debug and the device stand-ins printed so far.</summary>
    public string Log { get { return log.ToString(); } }

    public void Dispose()
    {
        world.Dispose();
        context.Unload();
    }
}
