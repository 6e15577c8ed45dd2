// Stand-in for the game's own servers (ranking, billing, country code, action-log collector,
// version info, font asset bundles), one HTTP loop on 127.0.0.1. The game's `*.example` hosts
// reach it through the engine stand-in's WWW (GAME_SERVER); it routes by path alone.
// Usage: GameServer [port]  (default 5080). Settings (environment): COUNTRY_CODE (default US),
// AOS_VERSION / IOS_VERSION (store versions, default 1.0.0, the game's version), ACTLOG_FILE
// (where the received action logs are appended, one JSON line each; default actlog.jsonl).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var countryCode = Env("COUNTRY_CODE", "US");
var versionInfo = new JsonObject { ["AOSVersion"] = Env("AOS_VERSION", "1.0.0"), ["IOSVersion"] = Env("IOS_VERSION", "1.0.0") }.ToJsonString();
var actLogFile = Env("ACTLOG_FILE", "actlog.jsonl");
// ActLogManager's secret keys, indexed by Rid % 9 in the batch hash.
var secretKey = Enumerable.Range(0, 9).Select(i => $"<secret-key-{i}>").ToArray();
const int TopCount = 10, AroundCount = 5;
var players = new Dictionary<string, Player>();
var leagues = new (string Name, decimal Asset)[] { ("Newbie", 0m), ("Rookie", 1e4m), ("Millionaire", 1e6m), ("Billionaire", 1e9m),
    ("Trillionaire", 1e12m), ("Quadrillionaire", 1e15m), ("HyperRich", 1e18m) };

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"game server stand-in on http://127.0.0.1:{port}/");

while (true)
{
    var ctx = listener.GetContext();
    int status = 200;
    string reply;
    try
    {
        var body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
        var path = ctx.Request.Url.AbsolutePath;
        (status, reply) = path switch
        {
            "/ranking/stat" => Stat(body, false),
            "/ranking/context" => Stat(body, true),
            "/api/receipt" => (200, "{\"ReplyCode\":\"Fail\",\"Products\":[]}"),
            "/api/touch" => (200, "OK"),
            "/appsflyer_country_code" => (200, countryCode),
            "/api/actlog" => ActLog(body),
            "/api/version" => (200, versionInfo),
            _ when ctx.Request.HttpMethod == "GET" => (200, ""),   // font asset bundles: blank bytes
            _ => (404, "not found"),
        };
        Console.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery} -> {status}");
    }
    catch (Exception e)
    {
        (status, reply) = (400, e.Message);
    }
    var bytes = Encoding.UTF8.GetBytes(reply);
    ctx.Response.StatusCode = status;
    ctx.Response.ContentLength64 = bytes.Length;
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}

// Keeps the posted stats (Id, Name, Score, CountryCode); with context, answers the ranking computed
// from every player posted so far.
(int, string) Stat(string body, bool context)
{
    var stat = JsonNode.Parse(body);
    var id = (string)stat["Id"];
    if (string.IsNullOrEmpty(id))
        return (400, "no Id");
    if (!players.TryGetValue(id, out var me))
        players[id] = me = new Player { Id = id };
    me.Name = (string)stat["Name"] ?? me.Name;
    me.Score = (long?)stat["Score"] ?? 0;
    me.CountryCode = (string)stat["CountryCode"] ?? me.CountryCode;
    if (!context)
        return (200, "{\"Result\":\"Ok\"}");

    var sorted = players.Values.OrderByDescending(p => p.Score).ThenBy(p => p.Id, StringComparer.Ordinal).ToList();
    var rank = sorted.IndexOf(me) + 1;
    var delta = me.LastLoadRank > 0 ? me.LastLoadRank - rank : 0;
    me.LastLoadRank = rank;
    JsonObject Entry(Player p) => new() { ["FacebookId"] = p.Id, ["Name"] = p.Name, ["Rank"] = sorted.IndexOf(p) + 1,
        ["Score"] = p.Score, ["CountryCode"] = p.CountryCode };
    var around = sorted.Skip(Math.Max(rank - 1 - AroundCount, 0)).Take(AroundCount * 2 + 1);
    return (200, new JsonObject
    {
        ["League"] = League(me.Score), ["GlobalRank"] = rank, ["DeltaRank"] = delta, ["TotalCount"] = sorted.Count,
        ["TopList"] = new JsonArray(sorted.Take(TopCount).Select(p => (JsonNode)Entry(p)).ToArray()),
        ["AroundList"] = new JsonArray(around.Select(p => (JsonNode)Entry(p)).ToArray()),
    }.ToJsonString());
}

// The league of a score as the game packs its asset (Score.ToInt: grade * 10^6 + integer * 1000 +
// fraction, a grade being a power of 1000), by the asset floors of the game's League table.
string League(long score)
{
    var grade = (int)(score / 1000000);
    var asset = grade == 0 ? score : (score % 1000000 / 1000) * Pow1000(grade) + score % 1000 * Pow1000(grade - 1);
    return leagues.Last(l => asset >= l.Asset).Name;
}

static decimal Pow1000(int n) => n == 0 ? 1m : 1000m * Pow1000(n - 1);

// Checks the batch hash as ActLogManager.CalcActLogHash makes it, then appends each log as a line.
(int, string) ActLog(string body)
{
    var req = JsonNode.Parse(body);
    var logs = req["Logs"]?.AsArray() ?? new JsonArray();
    var sb = new StringBuilder().Append((string)req["Snuid"]).Append(':').Append((string)req["Ver"]);
    string Cut(JsonNode s) => string.IsNullOrEmpty((string)s) ? "" : ((string)s).Substring(0, Math.Min(30, ((string)s).Length));
    foreach (var log in logs)
    {
        var rid = (int?)log["Rid"] ?? 0;
        sb.Append(':').Append(rid).Append(':').Append((int?)log["I0"] ?? 0).Append(':').Append(Cut(log["S0"]))
          .Append(':').Append(Cut(log["S1"])).Append(':').Append(secretKey[rid % 9]);
    }
    var hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(sb.ToString()))).ToLowerInvariant();
    if (hash != (string)req["H"])
        return (400, "{\"Result\":\"InvalidHash\"}");
    File.AppendAllLines(actLogFile, logs.Select(l => new JsonObject { ["Snuid"] = (string)req["Snuid"], ["Ver"] = (string)req["Ver"],
        ["Log"] = l.DeepClone() }.ToJsonString()));
    return (200, "{\"Result\":\"Ok\"}");
}

class Player
{
    public string Id, Name, CountryCode;
    public long Score;
    public int LastLoadRank;
}
