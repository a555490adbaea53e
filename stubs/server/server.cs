// A stand-in for the game's HTTP game server, lobby server and battle server, in one program.
// It lets the client run on one machine: it keeps accounts in memory and in a JSON data file, and
// computes every answer from the requests and its own state with simple rules (no canned replies).
// Usage: server.exe [http_port lobby_port battle_port data_file] (defaults 8080 8090 8091
// server-data.json); everything listens on 127.0.0.1 only. HTTP is in server_http.cs, accounts and
// game rules in server_data.cs, the lobby in server_lobby.cs and the battle areas in
// server_battle.cs. One lock (gate) guards all state; one timer thread drives every timed event.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class server
{
    // A purchase only goes through when a test switches this on; the stand-in never takes money.
    public static bool iap_paid;

    // Timing rules, per instance so a test may shorten them after start.
    public int battle_length = 1500;   // tenths of a second
    public int match_fill_ms = 3000;   // matchmaking fills the rest with bots after this
    public int room_go_ms = 2000;      // friend room: gomatch, then gobattle after this
    public int chare_ms = 5000;        // a character reported dead is reborn after this
    public int gem_ms = 7000;          // gem mode: a new gem near the middle every this often
    public int tick_ms = 100;          // timer step

    public int http_port, lobby_port, battle_port;
    public string data_file;

    readonly object gate = new object();
    readonly Random rng = new Random();
    volatile bool running;
    HttpListener http;
    TcpListener lobby_listener, battle_listener;
    readonly List<conn> conns = new List<conn>();
    int next_conn_id;

    // One TCP client of the lobby or battle server. pid is set by its login.
    class conn
    {
        public int id, pid;
        public bool battle;
        public Socket sock;
    }

    public static server start(int http_port, int lobby_port, int battle_port, string data_file)
    {
        server s = new server();
        s.http_port = http_port > 0 ? http_port : free_port();
        s.lobby_port = lobby_port > 0 ? lobby_port : free_port();
        s.battle_port = battle_port > 0 ? battle_port : free_port();
        s.data_file = data_file;
        s.load();
        s.running = true;
        s.http = new HttpListener();
        s.http.Prefixes.Add("http://127.0.0.1:" + s.http_port + "/");
        s.http.Start();
        s.lobby_listener = new TcpListener(IPAddress.Loopback, s.lobby_port);
        s.lobby_listener.Start();
        s.battle_listener = new TcpListener(IPAddress.Loopback, s.battle_port);
        s.battle_listener.Start();
        run(s.http_loop);
        run(() => s.accept_loop(s.lobby_listener, false));
        run(() => s.accept_loop(s.battle_listener, true));
        run(s.timer_loop);
        return s;
    }

    public void stop()
    {
        running = false;
        try { http.Close(); } catch { }
        try { lobby_listener.Stop(); } catch { }
        try { battle_listener.Stop(); } catch { }
        lock (gate)
        {
            foreach (conn c in conns.ToArray())
            {
                try { c.sock.Close(); } catch { }
            }
        }
    }

    static void Main(string[] args)
    {
        int hp = args.Length > 0 ? int.Parse(args[0]) : 8080;
        int lp = args.Length > 1 ? int.Parse(args[1]) : 8090;
        int bp = args.Length > 2 ? int.Parse(args[2]) : 8091;
        string file = args.Length > 3 ? args[3] : "server-data.json";
        server s = start(hp, lp, bp, file);
        Console.WriteLine("server stand-in: http 127.0.0.1:" + s.http_port + ", lobby " + s.lobby_port + ", battle " + s.battle_port + ", data " + Path.GetFullPath(file));
        Thread.Sleep(Timeout.Infinite);
    }

    static void run(ThreadStart f)
    {
        Thread t = new Thread(f);
        t.IsBackground = true;
        t.Start();
    }

    static int free_port()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    void accept_loop(TcpListener listener, bool battle)
    {
        while (running)
        {
            Socket sock;
            try
            {
                sock = listener.AcceptSocket();
            }
            catch
            {
                break;
            }
            sock.SendTimeout = 3000;
            conn c = new conn { sock = sock, battle = battle };
            lock (gate)
            {
                c.id = ++next_conn_id;
                conns.Add(c);
            }
            run(() => read_loop(c));
        }
    }

    // Reads JSON lines ending in "\r\n" and hands each to the lobby or battle rules under the lock.
    void read_loop(conn c)
    {
        try
        {
            StreamReader reader = new StreamReader(new NetworkStream(c.sock), new UTF8Encoding(false));
            string line;
            while (running && (line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                JObject m;
                try
                {
                    m = JObject.Parse(line);
                }
                catch
                {
                    continue;
                }
                lock (gate)
                {
                    if (c.battle)
                    {
                        battle_message(c, m);
                    }
                    else
                    {
                        lobby_message(c, m);
                    }
                }
            }
        }
        catch
        {
        }
        lock (gate)
        {
            conns.Remove(c);
            if (c.battle)
            {
                battle_closed(c);
            }
            else
            {
                lobby_closed(c);
            }
        }
        try { c.sock.Close(); } catch { }
    }

    // Every line the servers send: {"type":..,"id":..,"str":..} and "\r\n". Called under the lock.
    void send(conn c, string type, int id, string str)
    {
        if (c == null)
        {
            return;
        }
        string line = JsonConvert.SerializeObject(new { type, id, str = str ?? "" }) + "\r\n";
        try
        {
            c.sock.Send(Encoding.UTF8.GetBytes(line));
        }
        catch
        {
            try { c.sock.Close(); } catch { }
        }
    }

    void timer_loop()
    {
        while (running)
        {
            Thread.Sleep(tick_ms);
            try
            {
                lock (gate)
                {
                    DateTime now = DateTime.Now;
                    lobby_tick(now);
                    battle_tick(now);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("timer: " + e.Message);
            }
        }
    }

    static string json(object o)
    {
        return JsonConvert.SerializeObject(o);
    }

    static int get_int(JObject m, string key, int def = 0)
    {
        try
        {
            return (int?)m[key] ?? def;
        }
        catch
        {
            return def;
        }
    }
}
