// Accounts, the game's base tables and the rules that change an account (the server stand-in).
// The JSON field names are those of the client's data classes (data_collect, base_data_collect).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

public partial class server
{
    public class player_settings
    {
        public int music, sound, graphic, reslution, control;
    }

    public class daily_mission
    {
        public int winner, winner_collected, starplayer, starplayer_collected, recharge, recharge_collected;
    }

    public class daily_item
    {
        public int bought, coin_type, price;
    }

    public class daily_shop
    {
        public daily_item[] item_all = new daily_item[0];
    }

    public class player_data
    {
        public int lv = 1, total_trophy, coin, gem, soul_stone;
        public player_settings player_settings = new player_settings();
        public daily_mission daily_mission = new daily_mission();
        public daily_shop daily_shop = new daily_shop();
    }

    public class cha_player_data
    {
        public int id, trophy, high_trophy, trophy_lv, hp_lv, atk_lv, super_lv, frag_lv, frag_count;
    }

    public class map_player_data
    {
        public int collected_coin;
    }

    // One account as kept in the data file; a tester may write such a file by hand.
    public class account
    {
        public int id;
        public string password = "", name = "", day = "";
        public int exp, high_trophy, total_win, total_fire, total_star;
        public player_data player_data = new player_data();
        public cha_player_data[] cha_player_data = new cha_player_data[0];
        public map_player_data[] map_player_data = new map_player_data[0];
    }

    public class store
    {
        public int next_id = 1001;
        public List<account> accounts = new List<account>();
    }

    public class cha_base_data
    {
        public int rank, hp, atk, super;
        public int[] hp_step, atk_step, super_step, frag_step_hp, frag_step_atk, frag_step_super;
    }

    public class map_base_data
    {
        public int id, mode, max_coin;
    }

    public static string game_version = "1";
    public static readonly int[] arena_step = { 0, 50, 100, 200, 300, 450, 600, 800, 1000, 1300 };
    public static readonly int[] hp_price = prices(20, 10), atk_price = prices(20, 10), super_price = prices(30, 15), frag_price = prices(5, 5);
    public static readonly cha_base_data[] cha_bases =
    {
        cha(0, 1600, 320, 500, 1), cha(1, 1200, 420, 650, 1), cha(2, 2400, 260, 420, 2)
    };
    // Four events, modes 0-3, each on map 0 (scenes bf_gem_0, bf_star_0, bf_fire_0, bf_defend_0).
    public static readonly map_base_data[] map_bases = Enumerable.Range(0, 4).Select(i => new map_base_data { mode = i, max_coin = 100 }).ToArray();
    public static readonly int[] iap_gems = { 80, 500, 1200, 2500, 6500, 14000 };

    store data = new store();

    static int[] prices(int first, int step)
    {
        return Enumerable.Range(0, 20).Select(i => first + step * i).ToArray();
    }

    static cha_base_data cha(int rank, int hp, int atk, int super, int k)
    {
        return new cha_base_data
        {
            rank = rank, hp = hp, atk = atk, super = super,
            hp_step = new[] { 40 * k, 60 * k, 80 * k, 100 * k }, atk_step = new[] { 8, 12, 16, 20 },
            super_step = new[] { 12, 18, 24, 30 }, frag_step_hp = new[] { 20 * k, 30 * k, 40 * k, 50 * k },
            frag_step_atk = new[] { 4, 6, 8, 10 }, frag_step_super = new[] { 6, 9, 12, 15 }
        };
    }

    string base_data_json()
    {
        int left = (int)(DateTime.Today.AddDays(1) - DateTime.Now).TotalSeconds;
        return json(new
        {
            player_base_data = new { arena_step, cha_hp_price = hp_price, cha_atk_price = atk_price, cha_super_price = super_price, cha_frag_price = frag_price },
            cha_base_data = cha_bases,
            map_base_data = map_bases,
            day_time_left = left
        });
    }

    static string data_collect_json(account a)
    {
        return json(new { a.player_data, a.cha_player_data, a.map_player_data });
    }

    void load()
    {
        if (File.Exists(data_file))
        {
            data = JsonConvert.DeserializeObject<store>(File.ReadAllText(data_file)) ?? new store();
            foreach (account a in data.accounts)
            {
                data.next_id = Math.Max(data.next_id, a.id + 1);
                recount(a);
            }
        }
    }

    void save()
    {
        string tmp = data_file + ".tmp";
        File.WriteAllText(tmp, JsonConvert.SerializeObject(data, Formatting.Indented));
        if (File.Exists(data_file))
        {
            File.Delete(data_file);
        }
        File.Move(tmp, data_file);
    }

    account find(int id)
    {
        account a = data.accounts.FirstOrDefault(x => x.id == id);
        if (a != null)
        {
            check_day(a);
        }
        return a;
    }

    account new_account(string password, string name)
    {
        account a = new account { id = data.next_id++, password = password ?? "" };
        a.name = string.IsNullOrEmpty(name) ? "PLAYER" + a.id : name;
        a.player_data.coin = 500;
        a.player_data.gem = 100;
        a.player_data.soul_stone = 200;
        a.cha_player_data = new[] { new cha_player_data { id = 0 } };
        data.accounts.Add(a);
        check_day(a);
        save();
        return a;
    }

    // A new day clears the daily missions and event coins and rolls a new daily shop.
    void check_day(account a)
    {
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        if (a.map_player_data.Length != map_bases.Length)
        {
            a.map_player_data = map_bases.Select((m, i) => i < a.map_player_data.Length ? a.map_player_data[i] : new map_player_data()).ToArray();
        }
        if (a.day != today)
        {
            a.day = today;
            a.player_data.daily_mission = new daily_mission();
            foreach (map_player_data m in a.map_player_data)
            {
                m.collected_coin = 0;
            }
            new_daily_shop(a);
        }
        recount(a);
    }

    // Six items: slots 0 and 3 cost coins, 1 and 4 soul stones, 2 and 5 gems (see buy_daily_item).
    void new_daily_shop(account a)
    {
        int[] unit = { 50, 20, 5 };
        a.player_data.daily_shop = new daily_shop
        {
            item_all = Enumerable.Range(0, 6).Select(i => new daily_item { coin_type = i % 3, price = unit[i % 3] * rng.Next(1, 6) }).ToArray()
        };
    }

    // Derived values: player total trophies and level, character trophy levels, best trophies.
    static void recount(account a)
    {
        foreach (cha_player_data c in a.cha_player_data)
        {
            c.high_trophy = Math.Max(c.high_trophy, c.trophy);
            c.trophy_lv = arena_rank(c.trophy);
        }
        a.player_data.total_trophy = a.cha_player_data.Sum(c => c.trophy);
        a.high_trophy = Math.Max(a.high_trophy, a.player_data.total_trophy);
        // Level L is reached when exp covers the levels before it, as player_info_con.get_full_exp
        // counts them: level i (from 0) takes i*10+20 exp.
        int lv = 1;
        while (full_exp(lv) <= a.exp)
        {
            lv++;
        }
        a.player_data.lv = lv;
    }

    static int full_exp(int lv)
    {
        int total = 0;
        for (int i = 0; i < lv; i++)
        {
            total += i * 10 + 20;
        }
        return total;
    }

    static int arena_rank(int trophy)
    {
        int rank = 0;
        for (int i = 0; i < arena_step.Length; i++)
        {
            if (trophy >= arena_step[i])
            {
                rank = i;
            }
        }
        return rank;
    }

    // The client's buy_cha_upgrade checks: level below 20 and enough soul stones (hp, atk, super)
    // or enough of the character's own fragments (frag). up_type is 1-4.
    bool upgrade(account a, int up_type, int cha_id)
    {
        cha_player_data c = a.cha_player_data.FirstOrDefault(x => x.id == cha_id);
        if (c == null || up_type < 1 || up_type > 4)
        {
            return false;
        }
        int lv = new[] { c.hp_lv, c.atk_lv, c.super_lv, c.frag_lv }[up_type - 1];
        int price = lv < 20 ? new[] { hp_price, atk_price, super_price, frag_price }[up_type - 1][lv] : int.MaxValue;
        if ((up_type == 4 ? c.frag_count : a.player_data.soul_stone) < price)
        {
            return false;
        }
        if (up_type == 4)
        {
            c.frag_count -= price;
        }
        else
        {
            a.player_data.soul_stone -= price;
        }
        c.hp_lv += up_type == 1 ? 1 : 0;
        c.atk_lv += up_type == 2 ? 1 : 0;
        c.super_lv += up_type == 3 ? 1 : 0;
        c.frag_lv += up_type == 4 ? 1 : 0;
        return true;
    }

    // An item is paid in its coin_type (0 coin, 1 soul stone, 2 gem) and gives: for coins, soul
    // stones (price / 2); for soul stones, fragments of an owned character (price / 4, slot picks
    // the character); for gems, coins (price * 20).
    bool buy_daily_item(account a, int item_id)
    {
        player_data p = a.player_data;
        if (item_id < 0 || item_id >= p.daily_shop.item_all.Length || p.daily_shop.item_all[item_id].bought > 0)
        {
            return false;
        }
        daily_item it = p.daily_shop.item_all[item_id];
        if (it.coin_type == 0 && p.coin >= it.price)
        {
            p.coin -= it.price;
            p.soul_stone += it.price / 2;
        }
        else if (it.coin_type == 1 && p.soul_stone >= it.price)
        {
            p.soul_stone -= it.price;
            a.cha_player_data[item_id % a.cha_player_data.Length].frag_count += it.price / 4;
        }
        else if (it.coin_type == 2 && p.gem >= it.price)
        {
            p.gem -= it.price;
            p.coin += it.price * 20;
        }
        else
        {
            return false;
        }
        it.bought = 1;
        return true;
    }

    // Rewards: 10 wins give 200 coins, 10 star player games 20 gems, a purchase 100 soul stones.
    bool daily_reward(account a, int type)
    {
        daily_mission d = a.player_data.daily_mission;
        if (type == 0 && d.winner >= 10 && d.winner_collected == 0)
        {
            d.winner_collected = 1;
            a.player_data.coin += 200;
        }
        else if (type == 1 && d.starplayer >= 10 && d.starplayer_collected == 0)
        {
            d.starplayer_collected = 1;
            a.player_data.gem += 20;
        }
        else if (type == 2 && d.recharge >= 1 && d.recharge_collected == 0)
        {
            d.recharge_collected = 1;
            a.player_data.soul_stone += 100;
        }
        else
        {
            return false;
        }
        return true;
    }

    // Box type 0 costs 100 coins, 1 costs 15 gems (one item each), 2 costs 100 gems (ten items).
    // An item is 1-6 (20, 40 .. 640 soul stones) or 100 + id (unlocks a character not owned yet).
    int[] open_box(account a, int type)
    {
        player_data p = a.player_data;
        int cost = type == 0 ? 100 : type == 1 ? 15 : 100;
        if (type < 0 || type > 2 || (type == 0 ? p.coin : p.gem) < cost)
        {
            return null;
        }
        if (type == 0)
        {
            p.coin -= cost;
        }
        else
        {
            p.gem -= cost;
        }
        List<int> items = new List<int>();
        for (int n = 0; n < (type == 2 ? 10 : 1); n++)
        {
            int roll = rng.Next(100);
            List<int> locked = Enumerable.Range(0, cha_bases.Length).Where(id => a.cha_player_data.All(c => c.id != id)).ToList();
            if (roll < 8 && locked.Count > 0)
            {
                int id = locked[rng.Next(locked.Count)];
                a.cha_player_data = a.cha_player_data.Concat(new[] { new cha_player_data { id = id } }).ToArray();
                items.Add(100 + id);
                continue;
            }
            int k = roll < 50 ? 1 : roll < 75 ? 2 : roll < 88 ? 3 : roll < 95 ? 4 : roll < 99 ? 5 : 6;
            p.soul_stone += 20 << (k - 1);
            items.Add(k);
        }
        recount(a);
        return items.ToArray();
    }

    // A battle result for one player: win +8 trophies to the character played, loss -4 (not below
    // 0), draw none; exp 10 or 5; event coins 20 / 12 / 8 up to the event's max_coin for the day.
    void battle_result(int pid, int cha_id, int event_id, int mode, int outcome, bool star)
    {
        account a = find(pid);
        if (a == null)
        {
            return;
        }
        cha_player_data c = a.cha_player_data.FirstOrDefault(x => x.id == cha_id);
        if (c != null)
        {
            c.trophy = Math.Max(0, c.trophy + (outcome > 0 ? 8 : outcome < 0 ? -4 : 0));
        }
        a.exp += outcome > 0 ? 10 : 5;
        if (outcome > 0)
        {
            a.total_win++;
            a.player_data.daily_mission.winner++;
            if (mode == 2)
            {
                a.total_fire++;
            }
        }
        if (star)
        {
            a.total_star++;
            a.player_data.daily_mission.starplayer++;
        }
        if (event_id >= 0 && event_id < map_bases.Length)
        {
            map_player_data m = a.map_player_data[event_id];
            int gain = Math.Min(outcome > 0 ? 20 : outcome < 0 ? 8 : 12, Math.Max(0, map_bases[event_id].max_coin - m.collected_coin));
            m.collected_coin += gain;
            a.player_data.coin += gain;
        }
        recount(a);
    }
}
