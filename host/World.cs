using System;
using System.IO;
using UnityEngine;
using UnityStandIn;

/// <summary>
/// One run of the program: a fresh data folder, the scenes registered, scene 0 loaded. The commands
/// (load, run, call, click, set, show, quit) go through Exec, which returns what they print.
/// </summary>
public sealed class World : IDisposable
{
    readonly Commands commands = new Commands();
    readonly string dataDir;
    readonly bool ownDataDir;

    public string Started { get; private set; }
    public bool Quit { get { return commands.Quit; } }

    /// <param name="dataDir">Application.persistentDataPath; null for a new folder under the temp folder.</param>
    /// <param name="log">Where Debug and the device stand-ins print.</param>
    public World(string dataDir, TextWriter log)
    {
        ownDataDir = dataDir == null;
        this.dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
        Player.Log = log ?? TextWriter.Null;
        Player.Reset(this.dataDir);
        Scenes.Register();
        Started = Exec("load 0");
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public string Exec(string line)
    {
        StringWriter output = new StringWriter();
        commands.Run(line, output);
        return output.ToString();
    }

    public void Dispose()
    {
        Player.Reset(null);
        if (ownDataDir)
        {
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }
}
