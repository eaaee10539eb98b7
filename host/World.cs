using System;
using System.IO;
using UnityEngine;
using UnityStandIn;
using GameServer;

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
    /// <summary>The game server stand-in, started in-process.</summary>
    public Server Server { get; private set; }
    public bool Quit { get { return commands.Quit; } }

    /// <param name="dataDir">Application.persistentDataPath; null for a new folder under the temp folder.</param>
    /// <param name="log">Where Debug and the device stand-ins print.</param>
    public World(string dataDir, TextWriter log) : this(dataDir, log, false) { }

    /// <param name="ownAssets">Application.dataPath is a copy, in the data folder ("Assets"), of the
    /// game's Resources/ and Bundles/, which the editors write; else the output folder itself.</param>
    public World(string dataDir, TextWriter log, bool ownAssets)
    {
        ownDataDir = dataDir == null;
        this.dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
        Player.Log = log ?? TextWriter.Null;
        Player.Reset(this.dataDir);
        if (ownAssets)
        {
            string assets = Path.Combine(this.dataDir, "Assets");
            foreach (string folder in new[] { "Resources", "Bundles" })
                Copy(Path.Combine(AppContext.BaseDirectory, folder), Path.Combine(assets, folder));
            Player.DataPath = assets;
        }
        Uri configured = new Uri(SystemConfig.instance.global["game_server_url"]);
        Server = new Server(configured.Port);
        SystemConfig.instance.global["game_server_url"] = Server.Url + "api/";
        commands.Server = Server;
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

    static void Copy(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    public void Dispose()
    {
        Player.Reset(null);
        Player.DataPath = AppContext.BaseDirectory;
        Server.Dispose();
        if (ownDataDir)
        {
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }
}
