// Stand-in for the game's server (local, in memory): a small HttpListener program on http://localhost:8888/
// (ServerManager's LOCAL_SERVER_PATH; the port can be set by the first argument or GAME_SERVER_PORT).
// ServerManager posts form fields to /<Action>; each answer is computed from the request, the player's
// state and config.json, in the shape ServerManager's callback reads. A bad request is answered with
// the ErrorCodeData code as a plain integer body (HTTP 200), which ServerManager.ParseErrors reads.
// Any GET answers some bytes: the asset bundle BundleLoadTest downloads. No database, no accounts,
// nothing kept on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class Program {
    static int Main(string[] args) {
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
        if (string.IsNullOrEmpty(port)) port = "8888";
        string config = Path.Combine(AppContext.BaseDirectory, "config.json");
        if (!File.Exists(config)) config = "config.json";
        var server = new Server(Config.Load(config));
        HttpListener listener = null;
        for (int attempt = 1; listener == null; attempt++) {
            var next = new HttpListener();
            next.Prefixes.Add("http://localhost:" + port + "/");
            try {
                next.Start();
                listener = next;
            } catch (Exception e) {
                // a connection arriving while the listener starts can break the start: start again
                if (attempt == 50) {
                    Console.Error.WriteLine("Game server stand-in: cannot listen on port " + port + ": " + e.Message);
                    return 1;
                }
                Console.Error.WriteLine("Game server stand-in: start failed (" + e.GetType().Name + "), starting again");
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(100);
            }
        }
        Console.WriteLine("Game server stand-in listening on http://localhost:" + port + "/ (config hash " + server.C.Hash + ")");
        while (true) {
            var context = listener.GetContext();
            Task.Run(() => Serve(server, context));
        }
    }

    static void Serve(Server server, HttpListenerContext context) {
        var request = context.Request;
        string path = request.Url.AbsolutePath.Trim('/');
        byte[] body;
        int status = 200;
        try {
            if (request.HttpMethod == "POST" && server.Knows(path)) {
                var fields = ReadFields(request);
                string answer = server.Handle(path, fields);
                Console.WriteLine(path + " " + string.Join(" ", fields.Keys) + " -> " + (answer.Length > 160 ? answer.Substring(0, 160) + "..." : answer));
                body = Encoding.UTF8.GetBytes(answer);
            } else if (request.HttpMethod == "GET") {
                // The asset bundle: any path (e.g. /bundles/shipassets) answers a few bytes.
                string name = path.Length > 0 ? path.Substring(path.LastIndexOf('/') + 1) : "shipassets";
                Console.WriteLine("GET " + path + " -> bundle " + name);
                body = Encoding.ASCII.GetBytes("UnityFS\0stand-in asset bundle " + name + "\n");
                context.Response.ContentType = "application/octet-stream";
            } else {
                status = 404;
                body = Encoding.UTF8.GetBytes("unknown action " + path);
            }
        } catch (Exception e) {
            Console.WriteLine(path + " failed: " + e);
            body = Encoding.UTF8.GetBytes("3");
        }
        try {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        } catch (Exception) {
            // the client went away
        }
    }

    /// <summary>The posted fields: url-encoded (whatever Content-Type says) or multipart, plus the query string.</summary>
    static Dictionary<string, string> ReadFields(HttpListenerRequest request) {
        var fields = new Dictionary<string, string>();
        string text;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
        string type = request.ContentType ?? "";
        int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) && b >= 0) {
            string boundary = "--" + type.Substring(b + 9).Trim('"');
            foreach (string part in text.Split(boundary)) {
                int n = part.IndexOf("name=\""), split = part.IndexOf("\r\n\r\n");
                if (n < 0 || split < 0) continue;
                string name = part.Substring(n + 6, part.IndexOf('"', n + 6) - n - 6);
                string value = part.Substring(split + 4);
                fields[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
        } else {
            AddPairs(fields, text);
        }
        AddPairs(fields, request.Url.Query.TrimStart('?'));
        return fields;
    }

    static void AddPairs(Dictionary<string, string> fields, string text) {
        foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            if (!fields.ContainsKey(key)) fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
    }
}

/// <summary>The actions ServerManager posts, over the players kept in memory.</summary>
class Server {
    public readonly Config C;
    readonly Dictionary<string, Player> m_byDevice = new Dictionary<string, Player>();
    readonly Dictionary<string, Player> m_bySession = new Dictionary<string, Player>();
    readonly Dictionary<string, Func<Player, Dictionary<string, string>, object>> m_actions;
    readonly Random m_random = new Random();
    readonly object m_lock = new object();
    const int FfaFleetSize = 5;

    public Server(Config config) {
        C = config;
        m_actions = new Dictionary<string, Func<Player, Dictionary<string, string>, object>> {
            { "VerifyNickname", VerifyNickname }, { "GetConfig", GetConfig }, { "GetShipData", GetShipData },
            { "GetTimers", GetTimers }, { "GetTechs", (p, f) => p.Techs }, { "UnlockTech", UnlockTech },
            { "GetLeaderboard", GetLeaderboard }, { "FindLeagueOpponent", FindLeagueOpponent },
            { "VerifyBattleResult", VerifyBattleResult }, { "UploadShip", UploadShip }, { "BuyShip", BuyShip },
            { "PurchaseFFAShip", PurchaseFFAShip }, { "EnterFFABattle", EnterFFABattle }, { "BuySlot", BuySlot },
            { "InstantRepair", InstantRepair }, { "SellShip", SellShip }, { "UploadAchievements", UploadAchievements },
            { "GetFriendData", GetFriendData }, { "PurchaseVerificator", PurchaseVerificator },
        };
    }

    public bool Knows(string action) { return action == "AuthenticationServer" || m_actions.ContainsKey(action); }

    /// <summary>Answers one action: a string as it is, anything else as JSON, a Fail as its code.</summary>
    public string Handle(string action, Dictionary<string, string> f) {
        lock (m_lock) {
            try {
                object answer;
                if (action == "AuthenticationServer") {
                    answer = Authenticate(f);
                } else {
                    Player p;
                    Fail.Unless(m_bySession.TryGetValue(Get(f, "sessionID") ?? "", out p), Err.Session);
                    string hash = Get(f, "configHash");
                    if (action != "GetConfig")
                        Fail.Unless(hash == null || hash == "empty" || hash == C.Hash, Err.ConfigOutdated);
                    p.Refresh(C);
                    answer = m_actions[action](p, f);
                }
                return answer as string ?? JsonConvert.SerializeObject(answer);
            } catch (Fail e) {
                return e.Code.ToString();
            } catch (Exception e) when (e is JsonException || e is InvalidCastException || e is FormatException || e is ArgumentException) {
                return Err.Params.ToString(); // a field that is not the JSON it should be
            }
        }
    }

    #region helpers
    static string Get(Dictionary<string, string> f, string key) { string v; return f.TryGetValue(key, out v) ? v : null; }

    static int Int(Dictionary<string, string> f, string key) {
        int v;
        Fail.Unless(int.TryParse(Get(f, key), out v), Err.Params);
        return v;
    }

    static bool Flag(Dictionary<string, string> f, string key) { return string.Equals(Get(f, key), "true", StringComparison.OrdinalIgnoreCase); }

    static JObject Obj(string json) {
        Fail.Unless(!string.IsNullOrEmpty(json), Err.Params);
        var o = JToken.Parse(json) as JObject;
        Fail.Unless(o != null, Err.Params);
        return o;
    }

    /// <summary>The new balances, as the purchase callbacks read them.</summary>
    static object Money(Player p, bool success = true) {
        return new { success, newSoftValue = p.Soft, newHardValue = p.Hard };
    }

    static long Seconds(DateTime until) { return Math.Max(0, (long)Math.Ceiling((until - DateTime.UtcNow).TotalSeconds)); }

    /// <summary>Checks a ship JSON: a known blueprint, and modules that exist and that the player has unlocked.</summary>
    string CheckShip(Player p, string json) {
        JObject o = Obj(json);
        string blueprint = (string)o["blueprint"];
        C.Blueprint(blueprint);
        foreach (var m in o["modules"] as JArray ?? new JArray()) {
            var entry = m as JObject;
            string name = entry == null ? null : (string)(entry["module"] ?? entry["name"]);
            Fail.Unless(name != null && C.modules.ContainsKey(name), Err.Module);
            Fail.Unless(p.Techs.Contains(name), Err.Requirements);
        }
        return blueprint;
    }

    /// <summary>A posted "data": a SlotData JSON ({main, support, playerName}) or a bare ship JSON.</summary>
    string ReadShip(Player p, string data, string oldSupport, out string main, out string support) {
        JObject o = Obj(data);
        main = data;
        support = oldSupport ?? "";
        if (o["main"] != null) {
            main = (string)o["main"];
            support = (string)o["support"] ?? "";
        }
        string blueprint = CheckShip(p, main);
        var bp = C.Blueprint(blueprint);
        if (bp.ssc <= 0) support = "";
        else if (support != "") CheckShip(p, support);
        else if (bp.sname != null) support = BuiltIn.DefaultSupport(bp.sname);
        return blueprint;
    }

    static string MainBlueprint(JToken slotData) {
        try {
            var slot = JObject.Parse((string)slotData);
            return (string)JObject.Parse((string)slot["main"])["blueprint"];
        } catch (Exception) {
            return null;
        }
    }
    #endregion

    #region login, nickname, config
    object Authenticate(Dictionary<string, string> f) {
        string device = Get(f, "deviceID"), type = Get(f, "loginType") ?? "guest", token = Get(f, "fbAuth");
        Fail.Unless(!string.IsNullOrEmpty(device), Err.Params);
        Fail.Unless(type == "guest" || type == "facebook", Err.Params);
        if (type == "facebook") Fail.Unless(!string.IsNullOrEmpty(token), Err.FacebookToken);
        Player p;
        if (!m_byDevice.TryGetValue(device, out p)) {
            p = new Player { DeviceID = device };
            p.Techs.AddRange(C.modules.Where(m => m.Value.cst == 0).Select(m => m.Key));
            for (int i = 0; i < C.freeSlots; i++) p.Slots.Add(new Slot());
            if (p.Slots.Count == 0) p.Slots.Add(new Slot());
            p.Slots[0] = new Slot { Main = BuiltIn.StartingShip, Blueprint = "Scout", Durability = C.Blueprint("Scout").d };
            m_byDevice[device] = p;
        }
        if (type == "facebook") p.Fb = token;
        if (p.Session != null) m_bySession.Remove(p.Session);
        p.Session = Guid.NewGuid().ToString("N");
        m_bySession[p.Session] = p;
        p.Refresh(C);
        var answer = new JObject {
            ["sessionID"] = p.Session, ["nickname"] = p.Nickname, ["softCurrency"] = p.Soft, ["hardCurrency"] = p.Hard,
            ["level"] = p.Level, ["exp"] = p.Exp, ["rating"] = p.Rating, ["leagueWins"] = p.Wins, ["leagueLosses"] = p.Losses,
            ["achievements"] = p.Achievements, ["retentionBattles"] = p.Retention,
            ["ffaShips"] = JsonConvert.SerializeObject(p.FfaShips),
            ["timeToNextDaily"] = p.SecondsToNextDaily(), ["dailyProgress"] = p.DailyProgress,
        };
        if (Seconds(p.FfaReady) > 0) answer["ffaCD"] = Seconds(p.FfaReady);
        p.Retention = new JArray(); // reported once, at the next login
        return answer;
    }

    object VerifyNickname(Player p, Dictionary<string, string> f) {
        string name = (Get(f, "nickname") ?? "").Trim();
        bool valid = name.Length >= 3 && name.Length <= 16 && name.All(ch => char.IsLetterOrDigit(ch) || ch == ' ' || ch == '_' || ch == '-');
        // names the game treats as placeholders or built-in opponents (PlayerData.InsertEnemyName)
        foreach (string reserved in new[] { "default", "Training", "Challenger" })
            valid &= name.IndexOf(reserved, StringComparison.OrdinalIgnoreCase) < 0;
        Fail.Unless(valid, Err.InvalidNick);
        Fail.Unless(!m_byDevice.Values.Any(o => o != p && string.Equals(o.Nickname, name, StringComparison.OrdinalIgnoreCase)), Err.NickTaken);
        p.Nickname = name;
        return "true";
    }

    object GetConfig(Player p, Dictionary<string, string> f) {
        // An up-to-date hash gets an empty answer, which ConfigLoaded leaves alone.
        return Get(f, "configHash") == C.Hash ? "" : (object)new { hash = C.Hash, file = C.Text };
    }

    object UploadAchievements(Player p, Dictionary<string, string> f) {
        Obj(Get(f, "achievements"));
        p.Achievements = Get(f, "achievements");
        return "true";
    }

    object GetFriendData(Player p, Dictionary<string, string> f) {
        var ids = JsonConvert.DeserializeObject<List<string>>(Get(f, "friendJson") ?? "");
        Fail.Unless(ids != null, Err.Params);
        return m_byDevice.Values.Where(o => o != p && o.Fb != null && ids.Contains(o.Fb))
            .Select(o => new { nickname = o.Nickname, rating = o.Rating }).ToList();
    }

    object GetLeaderboard(Player p, Dictionary<string, string> f) {
        return m_byDevice.Values.Where(o => o.Nickname != "").OrderByDescending(o => o.Rating).ThenBy(o => o.Nickname).Take(100)
            .Select((o, i) => new { rank = i + 1, rating = o.Rating, name = o.Nickname }).ToList();
    }
    #endregion

    #region shipyard
    object GetShipData(Player p, Dictionary<string, string> f) { return p.Slots.Select(p.SlotData).ToList(); }

    object GetTimers(Player p, Dictionary<string, string> f) {
        var timers = new JObject();
        for (int i = 0; i < p.Slots.Count; i++) {
            var s = p.Slots[i];
            timers[i.ToString()] = new JObject { ["repairTime"] = s.InRepair ? Seconds(s.RepairUntil) : 0, ["durability"] = s.Empty ? 0 : s.Durability };
        }
        return timers;
    }

    object UnlockTech(Player p, Dictionary<string, string> f) {
        string tech = Get(f, "tech");
        Fail.Unless(tech != null && C.modules.ContainsKey(tech), Err.Module);
        if (p.Techs.Contains(tech)) return Money(p);
        var m = C.modules[tech];
        Fail.Unless(p.Level >= m.rl, Err.Requirements);
        Fail.Unless(p.Soft >= m.cst, Err.Currency);
        p.Soft -= m.cst;
        p.Techs.Add(tech);
        return Money(p);
    }

    object BuyShip(Player p, Dictionary<string, string> f) {
        int slot = Int(f, "slot");
        Fail.Unless(slot >= 0 && slot < p.Slots.Count && p.Slots[slot].Empty, Err.Slot);
        string main, support;
        string blueprint = ReadShip(p, Get(f, "data"), "", out main, out support);
        var bp = C.Blueprint(blueprint);
        if (Flag(f, "usingHard")) {
            // a locked purchase: hard currency instead of the level requirement
            Fail.Unless(p.Hard >= bp.hc, Err.Currency);
            p.Hard -= bp.hc;
        } else {
            Fail.Unless(p.Level >= bp.lr, Err.Requirements);
            int price = C.ShipPrice(bp, p.Level);
            Fail.Unless(p.Soft >= price, Err.Currency);
            p.Soft -= price;
        }
        p.Slots[slot] = new Slot { Main = main, Support = support, Blueprint = blueprint, Durability = bp.d };
        if (p.SellSlot == slot) p.SellSlot = -1;
        return Money(p);
    }

    object UploadShip(Player p, Dictionary<string, string> f) {
        int slot = Int(f, "slot");
        var s = p.Ship(slot);
        string main, support;
        string blueprint = ReadShip(p, Get(f, "data"), s.Support, out main, out support);
        Fail.Unless(blueprint == s.Blueprint, Err.BlueprintDiffers);
        bool ready;
        s.Main = main;
        s.Support = support;
        s.Ready = !bool.TryParse(Get(f, "battleReady"), out ready) || ready;
        return "true";
    }

    object BuySlot(Player p, Dictionary<string, string> f) {
        int index = p.Slots.Count - C.freeSlots;
        Fail.Unless(index >= 0 && index < C.slotPrices.Count, Err.Slot);
        Fail.Unless(p.Soft >= C.slotPrices[index], Err.Currency);
        p.Soft -= C.slotPrices[index];
        p.Slots.Add(new Slot());
        return Money(p);
    }

    object InstantRepair(Player p, Dictionary<string, string> f) {
        var s = p.Ship(Int(f, "slot"));
        if (!s.InRepair) return Money(p);
        var bp = C.Blueprint(s.Blueprint);
        Fail.Unless(p.Hard >= bp.rc, Err.Currency);
        p.Hard -= bp.rc;
        s.Durability = bp.d;
        s.RepairUntil = DateTime.MinValue;
        return Money(p);
    }

    object SellShip(Player p, Dictionary<string, string> f) {
        int slot = Int(f, "slot");
        var s = p.Ship(slot);
        var bp = C.Blueprint(s.Blueprint);
        // the offer made after a won battle, otherwise a chance of the blueprint's hard reward back
        int refund = p.SellSlot == slot ? p.SellHard : m_random.NextDouble() < C.recycleRefundChance ? bp.hrm : 0;
        p.Hard += refund;
        p.SellSlot = -1;
        p.Slots[slot] = new Slot();
        if (p.BattleSlot == slot) p.Battle = null;
        return Money(p);
    }

    /// <summary>The store can't be reached here to check a receipt, so every receipt is refused.</summary>
    object PurchaseVerificator(Player p, Dictionary<string, string> f) {
        return new { success = false, newSoftValue = p.Soft, newHardValue = p.Hard, bundle = Get(f, "bundle") ?? "invalid" };
    }
    #endregion

    #region league battles
    /// <summary>Other players' battle-ready ships, up to a level above the player.</summary>
    List<Opponent> Pool(Player p) {
        var pool = new List<Opponent>();
        foreach (var o in m_byDevice.Values.Where(o => o != p && o.Nickname != ""))
            for (int i = 0; i < o.Slots.Count; i++)
                if (!o.Slots[i].Empty && o.Slots[i].Ready)
                    pool.Add(new Opponent { Name = o.Nickname, Rating = o.Rating, Main = o.Slots[i].Main, Support = o.Slots[i].Support,
                        Blueprint = o.Slots[i].Blueprint, Owner = o, OwnerSlot = i });
        return pool.Where(o => C.blueprints.ContainsKey(o.Blueprint) && C.blueprints[o.Blueprint].lr <= p.Level + 1).ToList();
    }

    object FindLeagueOpponent(Player p, Dictionary<string, string> f) {
        int slot = Int(f, "slot");
        var s = p.Ship(slot);
        bool practice = Flag(f, "practice");
        if (!practice) Fail.Unless(!s.InRepair, Err.InRepair);
        var bp = C.Blueprint(s.Blueprint);
        var pool = Pool(p);
        if (pool.Count == 0) {
            // the game fights one of its own ships (Resources/EnemyShips), free; the replay names its blueprint
            p.BattleSlot = slot;
            p.Battle = practice ? null : new Opponent { Rating = p.Rating };
            return new { opponent = "empty" };
        }
        if (Flag(f, "reroll")) {
            int price = bp.rrc * (p.Rerolls + 1);
            Fail.Unless(p.Hard >= price, Err.Currency);
            p.Hard -= price;
            p.Rerolls++;
        } else {
            p.Rerolls = 0;
        }
        p.BattleSlot = slot;
        // one of the five nearest in rating, not the one shown last when there is another
        var near = pool.OrderBy(o => Math.Abs(o.Rating - p.Rating)).Take(5).ToList();
        var fresh = near.Where(o => p.LastOpponent == null || o.Main != p.LastOpponent.Main || o.Name != p.LastOpponent.Name).ToList();
        if (fresh.Count > 0) near = fresh;
        var opponent = near[m_random.Next(near.Count)];
        p.LastOpponent = opponent;
        p.Battle = practice ? null : opponent;
        return new { opponent = opponent.SlotData(), nextRerollPrice = bp.rrc * (p.Rerolls + 1), newHardValue = p.Hard };
    }

    object VerifyBattleResult(Player p, Dictionary<string, string> f) {
        var b = p.Battle;
        Fail.Unless(b != null, Err.BattleRegistered);
        JObject replay = Obj(Get(f, "replay"));
        p.Battle = null;
        p.SellSlot = -1;
        string enemy = MainBlueprint(replay["enemyShip"]);
        if (b.Blueprint == null) b.Blueprint = enemy;
        if (enemy != null && enemy != b.Blueprint) return "Cheater";
        bool won = replay["result"] != null && replay["result"].Type == JTokenType.Boolean && (bool)replay["result"];

        var ebp = C.Blueprint(b.Blueprint);
        int soft = won ? ebp.rm : ebp.rm / 4, hard = won ? ebp.hrm : 0;
        long xp = won ? ebp.xp : ebp.xp / 4;
        if (won) {
            p.Wins++;
            p.Rating += Math.Clamp(10 + (b.Rating - p.Rating) / 25, 2, 20);
        } else {
            p.Losses++;
            if (p.Rating >= 850) // only the leagues from Diamond up lose points (PlayerData.leagueData)
                p.Rating = Math.Max(0, p.Rating - Math.Clamp(10 + (p.Rating - b.Rating) / 25, 2, 20));
        }
        p.Soft += soft;
        p.Hard += hard;
        p.AddXp(C, xp);

        // wear: at durability 0 the ship is in repair for its blueprint's repair time
        bool canSell = false;
        Slot s = p.BattleSlot < p.Slots.Count && !p.Slots[p.BattleSlot].Empty ? p.Slots[p.BattleSlot] : null;
        if (s != null) {
            var pbp = C.Blueprint(s.Blueprint);
            s.Durability -= won ? C.durabilityLossOnWin : C.durabilityLossOnLoss;
            if (s.Durability <= 0) {
                s.Durability = 0;
                s.RepairUntil = DateTime.UtcNow.AddSeconds(pbp.rt);
            }
            if (won && m_random.NextDouble() < pbp.hrc) {
                canSell = true;
                p.SellSlot = p.BattleSlot;
                p.SellHard = Math.Max(1, pbp.hc / 2);
            }
        }

        // daily quest: DailyGoal wins within the day
        string daily = "";
        if (won && p.DailyProgress < Player.DailyGoal && ++p.DailyProgress == Player.DailyGoal) {
            var reward = new { hardReward = 5, softReward = 250, xpReward = 50 };
            p.Hard += reward.hardReward;
            p.Soft += reward.softReward;
            p.AddXp(C, reward.xpReward);
            daily = JsonConvert.SerializeObject(reward);
        }

        // the defending player learns of the battle at the next login
        if (b.Owner != null && s != null) {
            var abp = C.Blueprint(s.Blueprint);
            bool held = !won;
            long rxp = held ? abp.xp / 2 : abp.xp / 5, money = held ? abp.rm / 2 : 0;
            b.Owner.Soft += (int)money;
            b.Owner.AddXp(C, rxp);
            b.Owner.Retention.Add(JObject.FromObject(new { slot = b.OwnerSlot, blueprint = s.Blueprint, result = held, rewardXP = rxp, rewardMoney = money }));
        }

        return new {
            rewardMoney = soft, rewardHard = hard, xp, rating = p.Rating, enemyRating = b.Rating,
            canSell, hardReward = canSell ? p.SellHard : 0, shipEmptied = false, moneyFromEmpty = 0,
            timeToNextDaily = p.SecondsToNextDaily(), dailyProgress = p.DailyProgress, dailyRewards = daily,
        };
    }
    #endregion

    #region free-for-all
    object PurchaseFFAShip(Player p, Dictionary<string, string> f) {
        Fail.Unless(p.Level >= C.ffaLevelRequirement, Err.Requirements);
        int slot = Int(f, "slot");
        Fail.Unless(slot >= 0 && slot <= p.FfaShips.Count && slot < FfaFleetSize, Err.Slot);
        string main, support;
        var bp = C.Blueprint(ReadShip(p, Get(f, "data"), "", out main, out support));
        int price = (int)Math.Round(bp.cst * C.ffaPriceMultiplier) + bp.ffae;
        Fail.Unless(p.Soft >= price, Err.Currency);
        p.Soft -= price;
        if (slot == p.FfaShips.Count) p.FfaShips.Add(main); else p.FfaShips[slot] = main;
        return Money(p);
    }

    static string BlueprintOf(string ship) {
        try { return (string)JObject.Parse(ship)["blueprint"]; } catch (Exception) { return null; }
    }

    /// <summary>One free-for-all round: the player's fleet against up to three others, decided by fleet tiers and chance.</summary>
    object EnterFFABattle(Player p, Dictionary<string, string> f) {
        Fail.Unless(p.FfaShips.Count > 0 && Seconds(p.FfaReady) == 0, Err.Requirements);
        var fleets = new List<KeyValuePair<string, List<string>>> {
            new KeyValuePair<string, List<string>>(p.Nickname, p.FfaShips.Select(BlueprintOf).Where(C.blueprints.ContainsKey).ToList()) };
        foreach (var o in m_byDevice.Values.Where(o => o != p && o.Nickname != "" && o.FfaShips.Count > 0).OrderBy(o => m_random.Next()).Take(3))
            fleets.Add(new KeyValuePair<string, List<string>>(o.Nickname, o.FfaShips.Select(BlueprintOf).Where(C.blueprints.ContainsKey).ToList()));
        foreach (var o in BuiltIn.Opponents.OrderBy(o => m_random.Next()))
            if (fleets.Count < 4) fleets.Add(new KeyValuePair<string, List<string>>(o.Name, new List<string> { o.Blueprint, "Drone" }));
        Func<List<string>, double> strength = ships => ships.Sum(n => C.blueprints[n].t + 1.0);
        double mine = strength(fleets[0].Value);
        var destroyed = new List<string>();
        double xp = 0, hard = 0;
        var replay = fleets.Select((fleet, i) => new {
            nickname = fleet.Key,
            target = fleets[(i + 1 + m_random.Next(fleets.Count - 1)) % fleets.Count].Key,
            ships = fleet.Value.Select((ship, j) => {
                double odds = i == 0 ? mine / (mine + fleets.Skip(1).Average(o => strength(o.Value))) : 0.7 * mine / (mine + strength(fleet.Value));
                bool hit = m_random.NextDouble() < odds;
                if (i > 0 && hit) {
                    destroyed.Add(fleet.Key);
                    xp += C.blueprints[ship].xp * C.ffaEnemyExpMulti;
                    hard += C.blueprints[ship].hrm * C.ffaEnemyHardMulti;
                }
                return new { commander = j == 0, alive = i == 0 ? hit : !hit, ship };
            }).ToList(),
        }).ToList();
        p.FfaReady = DateTime.UtcNow.AddSeconds(C.ffaTimer);
        p.AddXp(C, (long)xp);
        p.Hard += (int)hard;
        return new { xpReward = (int)xp, hardReward = (int)hard, ffaCD = (int)C.ffaTimer, destroyedByPlayer = destroyed, replay };
    }
    #endregion
}
