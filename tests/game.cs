using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the engine stand-in's frame loop for the tests, with fixed steps.
public static class game
{
    public static void fresh()
    {
        Engine.reset();
        Engine.prefs_file = Path.GetTempFileName();
    }

    public static void run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            Engine.step(0.02f);
        }
    }

    public static bool run_until(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            Engine.step(0.02f);
            if (done())
            {
                return true;
            }
        }
        return false;
    }

    public static int free_port()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // Runs the host's frames at real-time pace, as network replies take real time.
    public static bool wait_for(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.1f)
        {
            host.run_command("wait 0.1");
            if (done())
            {
                return true;
            }
        }
        return false;
    }

    public static bool wait_for_scene(string name, float seconds)
    {
        return wait_for(() => Engine.scene_name == name, seconds);
    }
}
