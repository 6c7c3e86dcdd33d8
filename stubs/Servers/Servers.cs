// Stand-in for the game's online services: the rank server and the dictionary (HTTP) and the Photon cloud (relay), on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Stubs
{
    public sealed class Servers : IDisposable
    {
        public int HttpPort { get; private set; }
        public int RelayPort { get; private set; }
        HttpListener http;
        Relay relay;
        readonly WordNet words = new WordNet("/usr/share/wordnet");
        readonly List<Account> accounts = new List<Account>();

        class Account { public int Id; public string FbId, Name; public double Score; }

        static void Main(string[] args)
        {
            int httpPort = 5080, relayPort = 5055;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--http") httpPort = int.Parse(args[i + 1]);
                else if (args[i] == "--relay") relayPort = int.Parse(args[i + 1]);
                else { Console.Error.WriteLine("usage: Servers [--http PORT] [--relay PORT]"); return; }
            }
            Start(httpPort, relayPort);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts both listeners on 127.0.0.1; a port of 0 picks a free one (see HttpPort, RelayPort).</summary>
        public static Servers Start(int httpPort, int relayPort)
        {
            var s = new Servers();
            s.relay = new Relay(relayPort);
            s.RelayPort = s.relay.Port;
            s.HttpPort = httpPort != 0 ? httpPort : FreePort();
            s.http = new HttpListener();
            s.http.Prefixes.Add("http://127.0.0.1:" + s.HttpPort + "/");
            s.http.Start();
            new Thread(s.ServeHttp) { IsBackground = true }.Start();
            Console.WriteLine("http listening on 127.0.0.1:" + s.HttpPort);
            Console.WriteLine("relay listening on 127.0.0.1:" + s.RelayPort);
            return s;
        }

        public void Dispose() { http.Close(); relay.Dispose(); }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void ServeHttp()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string raw = ctx.Request.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q), query = q < 0 ? "" : raw.Substring(q + 1);
            string name = path.Substring(path.LastIndexOf('/') + 1), body;
            int status = 200;
            if (name == "user-register") body = Register(query);
            else if (name == "getplayer-rank") body = Rank(Param(query, "id"), Param(query, "score"));
            else if (name == "find-word") body = FindWord(Param(query, "word"));
            else { status = 404; body = "{\"statusCode\":404,\"data\":{}}"; }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static string Param(string query, string key)
        {
            foreach (string pair in query.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq)) == key)
                    return Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return "";
        }

        // The data parameter is a JSON object of strings: {"fb_id":"9","f_name":"Bo Li","score":"0"}.
        string Register(string query)
        {
            var fields = new Dictionary<string, string>();
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(Param(query, "data")))
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                        fields[p.Name] = p.Value.ToString();
            }
            catch (Exception) { return "{\"statusCode\":400,\"data\":{}}"; }
            fields.TryGetValue("fb_id", out string fbId);
            fields.TryGetValue("f_name", out string fname);
            fields.TryGetValue("score", out string score);
            lock (accounts)
            {
                var a = accounts.Find(x => x.FbId == (fbId ?? ""));
                if (a == null) accounts.Add(a = new Account { Id = accounts.Count + 1, FbId = fbId ?? "" });
                a.Name = fname ?? "";
                a.Score = Math.Max(a.Score, ParseScore(score));
                return "{\"statusCode\":200,\"data\":{\"id\":" + a.Id + ",\"fb_id\":\"" + Esc(a.FbId) + "\",\"name\":\"" + Esc(a.Name) + "\"}}";
            }
        }

        static double ParseScore(string s)
        {
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) return v;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v) ? v : 0;
        }

        static string Num(double v) => v.ToString("R", CultureInfo.InvariantCulture);

        // Keeps the player's best score; answers the player's rank and score (0 when unknown) and the ranked list.
        string Rank(string id, string score)
        {
            lock (accounts)
            {
                var me = accounts.Find(x => x.FbId == id);
                if (me != null) me.Score = Math.Max(me.Score, ParseScore(score));
                int RankOf(Account a) => 1 + accounts.Count(x => x.Score > a.Score);
                var sb = new StringBuilder("{\"statusCode\":200,\"data\":{\"rank\":" + (me == null ? 0 : RankOf(me))
                    + ",\"score\":" + Num(me == null ? 0 : me.Score) + ",\"rankList\":[");
                bool first = true;
                foreach (var a in accounts.OrderByDescending(x => x.Score))
                {
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append("{\"id\":" + a.Id + ",\"score\":\"" + Num(a.Score) + "\",\"fb_id\":\"" + Esc(a.FbId)
                        + "\",\"rank\":" + RankOf(a) + ",\"name\":\"" + Esc(a.Name) + "\"}");
                }
                return sb.Append("]}}").ToString();
            }
        }

        string FindWord(string word)
        {
            var e = words.Find(word);
            if (e == null) return "{\"statusCode\":404,\"data\":{}}";
            return "{\"statusCode\":200,\"data\":{\"word\":\"" + Esc(e.Word) + "\",\"word_type\":\"" + e.Type
                + "\",\"word_description\":\"" + Esc(e.Definition) + "\",\"word_offenssive\":\"" + (e.Offensive ? "1" : "0")
                + "\",\"id\":\"" + e.Id + "\"}}";
        }

        static string Esc(string s) =>
            string.Concat(s.Select(c => c == '"' || c == '\\' ? "\\" + c : c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString()));
    }
}
