// Test support: the stand-in servers on free ports, and devices (hosts in stepped mode) on fresh
// PlayerPrefs files.
using System;
using System.IO;
using System.Linq;
using Stubs;
using UnityEngine;
using Xunit;

public sealed class ServersFixture : IDisposable
{
    public readonly Servers Servers = Servers.Start(0, 0);

    public void Dispose()
    {
        Servers.Dispose();
    }
}

[CollectionDefinition("servers")]
public class ServersCollection : ICollectionFixture<ServersFixture>
{
}

public static class Device
{
    public static Host Start(ServersFixture servers, params string[] options)
    {
        string http = "http://127.0.0.1:" + servers.Servers.HttpPort + "/";
        string[] args = { "--prefs", Path.GetTempFileName(), "--base-url", http, "--dictionary-url", http + "find-word",
            "--relay", "127.0.0.1:" + servers.Servers.RelayPort };
        return new Host(args.Concat(options).ToArray());
    }

    /// <summary>Steps the devices side by side, frame by frame.</summary>
    public static void Wait(float seconds, params Host[] hosts)
    {
        for (int i = 0; i < Math.Ceiling(seconds / Host.FrameTime); i++)
        {
            foreach (Host host in hosts)
            {
                host.Frame(Host.FrameTime);
            }
        }
    }

    /// <summary>Steps the device until done() holds, giving worker threads (task continuations)
    /// real time to run between frames.</summary>
    public static void Until(this Host host, Func<bool> done, float seconds = 60)
    {
        for (int i = 0; i < seconds / Host.FrameTime && !done(); i++)
        {
            System.Threading.Thread.Sleep(2);
            host.Frame(Host.FrameTime);
        }
        Assert.True(done());
    }

    public static string Pref(this Host host, string key)
    {
        host.World.Enter();
        return PlayerPrefs.GetString(key);
    }

    public static float PrefFloat(this Host host, string key)
    {
        host.World.Enter();
        return PlayerPrefs.GetFloat(key);
    }

    public static void SetPref(this Host host, string key, string value)
    {
        host.World.Enter();
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>The active object at PATH, or null.</summary>
    public static GameObject Find(this Host host, string path)
    {
        host.World.Enter();
        int slash = path.IndexOf('/');
        GameObject root = host.World.Roots.FirstOrDefault(r => r != null && r.name == path.Substring(0, slash));
        Transform found = root == null ? null : root.transform.Find(path.Substring(slash + 1));
        return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
    }
}
