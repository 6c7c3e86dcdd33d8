// The console program: one device, frames in real time, commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Host host;
        try
        {
            host = new Host(args);
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine("options: --prefs FILE --base-url URL --dictionary-url URL --relay HOST:PORT --account-id ID --account-name NAME --account-picture URL --scene NAME");
            return 2;
        }
        host.RealTime = true;
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        while (!host.Done)
        {
            string line;
            while (!host.Done && lines.TryTake(out line))
            {
                Console.Out.WriteLine(host.Run(line));
                Console.Out.Flush();
            }
            if (lines.IsCompleted)
            {
                break;
            }
            host.Tick();
        }
        host.World.Enter();
        PlayerPrefs.Save();
        return 0;
    }
}
