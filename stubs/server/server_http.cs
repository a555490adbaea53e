// The HTTP game server of the stand-in: bs_*.php form posts, news pictures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class server
{
    // A 1x1 white PNG, served for every picture the news file names.
    static readonly byte[] blank_png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");

    void http_loop()
    {
        while (running)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = http.GetContext();
            }
            catch
            {
                break;
            }
            ThreadPool.QueueUserWorkItem(_ => http_handle(ctx));
        }
    }

    void http_handle(HttpListenerContext ctx)
    {
        try
        {
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            byte[] body;
            string ctype = "text/plain; charset=utf-8";
            if (path.StartsWith("news/") && news_entries().Any(n => n.title_pic.EndsWith(path) || n.info_pic.EndsWith(path)))
            {
                body = blank_png;
                ctype = "image/png";
            }
            else
            {
                Dictionary<string, string> form = read_form(ctx.Request);
                string name = path.EndsWith(".php") ? path.Substring(0, path.Length - 4) : path;
                string reply;
                lock (gate)
                {
                    reply = http_answer(name, form);
                }
                if (reply == null)
                {
                    ctx.Response.StatusCode = 404;
                    reply = "error";
                }
                body = Encoding.UTF8.GetBytes(reply);
            }
            ctx.Response.ContentType = ctype;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }
        catch (Exception e)
        {
            Console.WriteLine("http: " + e.Message);
        }
        try { ctx.Response.Close(); } catch { }
    }

    // Form fields from a urlencoded or multipart body, and from the query string.
    static Dictionary<string, string> read_form(HttpListenerRequest req)
    {
        Dictionary<string, string> f = new Dictionary<string, string>();
        string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
        string ctype = req.ContentType ?? "";
        int b = ctype.IndexOf("boundary=");
        if (b >= 0)
        {
            string boundary = "--" + ctype.Substring(b + 9).Trim('"', ' ');
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int head_end = part.IndexOf("\r\n\r\n");
                int n = part.IndexOf("name=\"");
                if (head_end < 0 || n < 0 || n > head_end)
                {
                    continue;
                }
                string key = part.Substring(n + 6, part.IndexOf('"', n + 6) - n - 6);
                string value = part.Substring(head_end + 4);
                f[key] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
        }
        else
        {
            foreach (string pair in (req.Url.Query.TrimStart('?') + "&" + body).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    f[unescape(pair.Substring(0, eq))] = unescape(pair.Substring(eq + 1));
                }
            }
        }
        return f;
    }

    static string unescape(string s)
    {
        return Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    static string field(Dictionary<string, string> f, string key)
    {
        string v;
        return f.TryGetValue(key, out v) ? v : "";
    }

    static int ifield(Dictionary<string, string> f, string key)
    {
        int v;
        return int.TryParse(field(f, key).Trim(), out v) ? v : 0;
    }

    // A net_data reply; data defaults to the account's data_collect.
    static Dictionary<string, object> net(string type, account a, string data = null)
    {
        return new Dictionary<string, object>
        {
            ["type"] = type, ["data"] = data ?? (a == null ? "" : data_collect_json(a)), ["account_id"] = a == null ? 0 : a.id,
            ["name"] = a == null ? "" : a.name, ["rank_str"] = "", ["rank"] = 0,
            ["total_trophy"] = a == null ? 0 : a.player_data.total_trophy, ["box_item"] = ""
        };
    }

    // True when the client's game_version (a number like 1, or 1.2.3) is older than the server's.
    static bool old_version(string v)
    {
        Version client = version(v.Trim());
        return client != null && client < version(game_version);
    }

    static Version version(string s)
    {
        Version v;
        return Version.TryParse(s.Contains(".") ? s : s + ".0", out v) ? v : null;
    }

    string base_url()
    {
        return "http://127.0.0.1:" + http_port + "/";
    }

    // Returns the reply body; null for an unknown address.
    string http_answer(string name, Dictionary<string, string> f)
    {
        if (name == "bs_check_server" || name == "bs_check_data")
        {
            if (old_version(field(f, "game_version")))
            {
                return json(net("update", null, base_url() + "update"));
            }
            return name == "bs_check_server" ? json(net("ok", null, "")) : json(net("data", null, base_data_json()));
        }
        if (name == "bs_login")
        {
            account a = find(ifield(f, "account_id"));
            if (a == null)
            {
                a = new_account(field(f, "password"), field(f, "name"));
            }
            else if (a.password != field(f, "password"))
            {
                return "error";
            }
            return json(net("login", a));
        }
        if (name == "bs_login_other_account")
        {
            account a = find(ifield(f, "account_id"));
            return a == null ? "noaccount" : a.password != field(f, "password") ? "passwordwrong" : json(net("login", a));
        }
        if (name == "bs_get_playerinfo")
        {
            account a = find(ifield(f, "account_id"));
            if (a == null)
            {
                return "error";
            }
            return json(new
            {
                a.id, a.name, a.player_data.lv, a.exp, a.player_data.total_trophy, a.high_trophy, a.total_win, a.total_fire, a.total_star,
                cha_info_all = a.cha_player_data.Select(c => new { c.id, tro = c.trophy, trolv = c.trophy_lv, cha_up = c.hp_lv + c.atk_lv + c.super_lv + c.frag_lv * 2 })
            });
        }
        if (name == "bs_get_news")
        {
            return json(news_entries());
        }
        if (name == "" || name == "update")
        {
            return name == "" ? "arena game server stand-in" : "no update is published by the stand-in";
        }
        if (!name.StartsWith("bs_"))
        {
            return null;
        }
        account me = find(ifield(f, "account_id"));
        if (me == null || me.password != field(f, "password"))
        {
            return "error";
        }
        return account_answer(name, f, me);
    }

    string account_answer(string name, Dictionary<string, string> f, account a)
    {
        bool ok = true;
        Dictionary<string, object> reply = null;
        switch (name)
        {
            case "bs_refresh_player":
                return json(net("ok", a));
            case "bs_save_setting":
                try
                {
                    a.player_data.player_settings = JsonConvert.DeserializeObject<player_settings>(field(f, "settings")) ?? a.player_data.player_settings;
                }
                catch
                {
                    ok = false;
                }
                break;
            case "bs_change_name":
                string new_name = field(f, "name").Trim();
                bool paid = ifield(f, "gem") == 1;
                ok = new_name.Length > 0 && new_name.Length <= 20 && (!paid || a.player_data.gem >= 50);
                if (ok)
                {
                    a.name = new_name;
                    a.player_data.gem -= paid ? 50 : 0;
                }
                break;
            case "bs_change_password":
                string pw = field(f, "new_password");
                ok = pw.Length > 0;
                if (ok)
                {
                    a.password = pw;
                    reply = net("ok", a, pw);
                }
                break;
            case "bs_upgrade":
                ok = upgrade(a, ifield(f, "up_type"), ifield(f, "cha_id"));
                break;
            case "bs_refresh_daily_shop":
                ok = a.player_data.gem >= 15;
                if (ok)
                {
                    a.player_data.gem -= 15;
                    new_daily_shop(a);
                }
                break;
            case "bs_buy_daily_item":
                ok = buy_daily_item(a, ifield(f, "item_id"));
                break;
            case "bs_get_daily_reward":
                ok = daily_reward(a, ifield(f, "reward_type"));
                break;
            case "bs_open_box":
                int[] items = open_box(a, ifield(f, "type"));
                ok = items != null;
                if (ok)
                {
                    reply = net("ok", a);
                    reply["box_item"] = json(items);
                }
                break;
            case "bs_get_rank":
                List<account> order = data.accounts.OrderByDescending(x => x.player_data.total_trophy).ThenBy(x => x.id).ToList();
                reply = net("rank", a);
                reply["rank_str"] = json(order.Take(100).Select(x => new { t = x.player_data.total_trophy, i = x.id, n = x.name }));
                reply["rank"] = order.IndexOf(a);
                return json(reply);
            case "bs_iap_test":
                int iap = ifield(f, "iap_id");
                if (!iap_paid || iap < 0 || iap >= iap_gems.Length)
                {
                    return json(net("unpaid", a));
                }
                a.player_data.gem += iap_gems[iap];
                a.player_data.daily_mission.recharge++;
                reply = net("paid", a);
                break;
            default:
                return null;
        }
        if (!ok)
        {
            return "error";
        }
        recount(a);
        save();
        return json(reply ?? net("ok", a));
    }

    public class news_collect
    {
        public string title = "", title_pic = "", info = "", info_pic = "", link = "", timestr = "";
    }

    // The news file beside the program; picture and link names without "http" become addresses
    // of this server.
    news_collect[] news_entries()
    {
        string file = Path.Combine(Path.GetDirectoryName(typeof(server).Assembly.Location), "news.json");
        if (!File.Exists(file))
        {
            return new news_collect[0];
        }
        news_collect[] all = JsonConvert.DeserializeObject<news_collect[]>(File.ReadAllText(file)) ?? new news_collect[0];
        foreach (news_collect n in all)
        {
            n.title_pic = absolute(n.title_pic);
            n.info_pic = absolute(n.info_pic);
            n.link = absolute(n.link);
        }
        return all;
    }

    string absolute(string s)
    {
        return string.IsNullOrEmpty(s) || s.StartsWith("http") ? s ?? "" : base_url() + s.TrimStart('/');
    }
}
