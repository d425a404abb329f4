// A plain stand-in for the game's King of the Hill server: an HTTP listener on loopback answering
// /api/playtest/king_of_the_hill, _continue, _resume and /api/ping as C_KingOfTheHill.MakePostRequest
// expects (gzip request and response bodies). The ladder lives in memory, one per season, built only
// from what the requests send:
// - king_of_the_hill (a team: nickname, steamID, version, season, units, layout, mutations, gameLog):
//   the team enters at the bottom of its season's ladder. On an empty ladder it becomes the king
//   and the answer is error FIRST_ENTRY; otherwise it gets a guid and its enemy is the team just
//   above it: { currentSeason, team, enemyTeam, leaderboard }.
// - king_of_the_hill_continue (season, teamGuid, enemyGuid, result): a win puts the team in its
//   enemy's place (the teams between move down one); at the top the run ends with { place: 1 },
//   else the next enemy is the team just above. A loss ends the run: { place: <its place> }.
// - king_of_the_hill_resume (version, season, teamGuid): the saved state, as the last answer gave it.
// - ping: { currentSeason }.
// A team is { guid, nickname, steamID, units, layout, mutations } as its player sent it; the
// leaderboard is every team of the season in place order, each { guid, nickname, steamID, place }.
// currentSeason is the newest season any request has named (its "season", or its version's or
// appVersion's major.minor); it can be set. Errors are answered as { currentSeason, error, message }.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class KothServer : LoopbackServer
    {
        class Entry
        {
            public string guid;
            public string season;
            public JObject payload;     // the team as its player sent it
            public bool running;        // the run goes on: the team has an enemy to fight
            public string enemyGuid;
            public int endPlace;        // the place the run ended at
        }

        readonly object gate = new object();
        readonly Dictionary<string, List<Entry>> ladders = new Dictionary<string, List<Entry>>();
        readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        public string CurrentSeason { get; set; }

        protected override void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod != "POST")
            {
                Answer(context, 405, null);
                return;
            }
            JObject request;
            try
            {
                request = ReadBody(context.Request);
            }
            catch (Exception e)
            {
                Answer(context, 400, Encoding.UTF8.GetBytes(e.Message));
                return;
            }
            JObject response;
            lock (gate)
            {
                NoteSeason(request.Value<string>("season"));
                NoteSeason(SeasonOf(request.Value<string>("version")));
                NoteSeason(SeasonOf(request.Value<string>("appVersion")));
                switch (path)
                {
                    case "/api/ping": response = Answer(); break;
                    case "/api/playtest/king_of_the_hill": response = Enter(request); break;
                    case "/api/playtest/king_of_the_hill_continue": response = Continue(request); break;
                    case "/api/playtest/king_of_the_hill_resume": response = Resume(request); break;
                    default: response = null; break;
                }
            }
            if (response == null)
                Answer(context, 404, null);
            else
            {
                context.Response.ContentType = "application/json";
                context.Response.AddHeader("Content-Encoding", "gzip");
                Answer(context, 200, GZip(response.ToString(Formatting.None)));
            }
        }

        JObject Enter(JObject request)
        {
            var season = request.Value<string>("season") ?? SeasonOf(request.Value<string>("version"));
            if (season == null)
                return Error("NO_SEASON", "The request names no season");
            var ladder = Ladder(season);
            var entry = new Entry { guid = Guid.NewGuid().ToString("N"), season = season, payload = request };
            entries[entry.guid] = entry;
            ladder.Add(entry);
            if (ladder.Count == 1)
            {
                entry.endPlace = 1;
                return Error("FIRST_ENTRY", null);
            }
            entry.running = true;
            entry.enemyGuid = ladder[ladder.Count - 2].guid;
            return State(entry);
        }

        JObject Continue(JObject request)
        {
            if (!entries.TryGetValue(request.Value<string>("teamGuid") ?? "", out var entry))
                return Error("UNKNOWN_TEAM", "No team with this guid");
            if (!entry.running)
                return Error("RUN_ENDED", "The team's run has ended");
            if (request.Value<string>("enemyGuid") != entry.enemyGuid)
                return Error("WRONG_ENEMY", "The team's enemy is another one");
            var ladder = ladders[entry.season];
            if (request.Value<bool?>("result") == true)
            {
                int enemyPlace = ladder.IndexOf(entries[entry.enemyGuid]);
                if (enemyPlace < ladder.IndexOf(entry))
                {
                    ladder.Remove(entry);
                    ladder.Insert(enemyPlace, entry);
                }
                int place = ladder.IndexOf(entry);
                if (place > 0)
                {
                    entry.enemyGuid = ladder[place - 1].guid;
                    return State(entry);
                }
            }
            entry.running = false;
            entry.enemyGuid = null;
            entry.endPlace = ladder.IndexOf(entry) + 1;
            return State(entry);
        }

        JObject Resume(JObject request)
        {
            if (!entries.TryGetValue(request.Value<string>("teamGuid") ?? "", out var entry))
                return Error("UNKNOWN_TEAM", "No team with this guid");
            return State(entry);
        }

        // A running team: itself, its enemy and the leaderboard; an ended run: its place.
        JObject State(Entry entry)
        {
            var response = Answer();
            if (!entry.running)
            {
                response["place"] = entry.endPlace;
                return response;
            }
            response["team"] = Team(entry);
            response["enemyTeam"] = Team(entries[entry.enemyGuid]);
            var leaderboard = new JArray();
            var ladder = ladders[entry.season];
            for (int i = 0; i < ladder.Count; i++)
            {
                var row = User(ladder[i]);
                row["place"] = i + 1;
                leaderboard.Add(row);
            }
            response["leaderboard"] = leaderboard;
            return response;
        }

        static JObject User(Entry entry)
        {
            var user = new JObject { ["guid"] = entry.guid, ["nickname"] = entry.payload.Value<string>("nickname") ?? "" };
            if (ulong.TryParse(entry.payload.Value<string>("steamID"), out var steamID))
                user["steamID"] = steamID;
            return user;
        }

        static JObject Team(Entry entry)
        {
            var team = User(entry);
            team["units"] = entry.payload["units"]?.DeepClone() ?? new JArray();
            team["layout"] = entry.payload["layout"]?.DeepClone() ?? new JArray();
            if (entry.payload["mutations"] != null)
                team["mutations"] = entry.payload["mutations"].DeepClone();
            return team;
        }

        JObject Answer() => new JObject { ["currentSeason"] = CurrentSeason };

        JObject Error(string error, string message)
        {
            var response = Answer();
            response["error"] = error;
            if (message != null)
                response["message"] = message;
            return response;
        }

        List<Entry> Ladder(string season)
        {
            if (!ladders.TryGetValue(season, out var ladder))
                ladders[season] = ladder = new List<Entry>();
            return ladder;
        }

        void NoteSeason(string season)
        {
            if (season != null && (CurrentSeason == null || SeasonOrder(season) > SeasonOrder(CurrentSeason)))
                CurrentSeason = season;
        }

        static Version SeasonOrder(string season) => Version.TryParse(season, out var version) ? version : new Version(0, 0);

        static string SeasonOf(string version) => Version.TryParse(version, out var v) ? $"{v.Major}.{v.Minor}" : null;

        // The body as FS.GZipForServer writes it: gzip (trailing bytes after it ignored) of one JSON
        // object, which may be followed by more text.
        static JObject ReadBody(HttpListenerRequest request)
        {
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            body.Position = 0;
            Stream text = body;
            if (string.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                text = new GZipStream(body, CompressionMode.Decompress);
            using (var reader = new JsonTextReader(new StreamReader(text, Encoding.UTF8)))
                return JObject.Load(reader);
        }

        static byte[] GZip(string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            using (var stream = new MemoryStream())
            {
                using (var zip = new GZipStream(stream, CompressionMode.Compress))
                    zip.Write(bytes, 0, bytes.Length);
                return stream.ToArray();
            }
        }
    }

    // The HTTP part both stand-in servers share: a listener on 127.0.0.1 and its request loop, each
    // request handed to Handle on a pool thread.
    public abstract class LoopbackServer
    {
        HttpListener listener;

        public int Port { get; private set; }

        // Listens on 127.0.0.1:port (0: a free port); returns the port.
        public int Start(int port = 0)
        {
            listener = Listen(port, out var bound);
            Port = bound;
            Serve(listener, Handle);
            return Port;
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        protected abstract void Handle(HttpListenerContext context);

        static HttpListener Listen(int port, out int bound)
        {
            for (int attempt = 0; ; attempt++)
            {
                bound = port;
                if (bound == 0)
                {
                    var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    bound = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{bound}/");
                try
                {
                    listener.Start();
                    return listener;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                    listener.Close();
                }
            }
        }

        static void Serve(HttpListener listener, Action<HttpListenerContext> handle)
        {
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            handle(context);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine($"[server] {context.Request.Url}: {e.Message}");
                            try { Answer(context, 500, null); } catch (Exception) { }
                        }
                    });
                }
            });
        }

        protected static void Answer(HttpListenerContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            body ??= new byte[0];
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
