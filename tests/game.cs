using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the engine stand-in's frame loop for the tests, with fixed steps.
public static class game
{
    public static void fresh()
    {
        // Ends the receive loops of an earlier test's client, which spin once their server is gone
        // (its disconnect aborts the threads, which Mono now and then fails at).
        if (lanridex_client.Instance != null)
        {
            lanridex_client.Instance.stopthread = true;
            typeof(lanridex_client).GetField("stop_lobby_thread", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lanridex_client.Instance, true);
        }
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
                // A scene loaded at the end of a frame gets its Start in the next one.
                host.run_command("wait 0.02");
                return true;
            }
        }
        return false;
    }

    public static void wait_for_scene(string name, float seconds)
    {
        wait_for(() => Engine.scene_name == name, seconds);
        Assert.Equal(name, Engine.scene_name);
    }

    // The server stand-in on free ports, with the game pointed at it.
    public static server online()
    {
        server s = server.start(0, 0, 0, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        bs_class.server_url = "http://127.0.0.1:" + s.http_port + "/";
        bs_class.lobby_port = s.lobby_port;
        return s;
    }

    // A new device started as the host starts it, through login and set name into the hub.
    public static void enter_hub()
    {
        fresh();
        host.register_all();
        logo_con.tried_time = 0;
        Engine.load_scene("manager");
        wait_for_scene("setname", 10);
        host.run_command("button ui_set_name");
        wait_for_scene("mainbar", 10);
    }
}
