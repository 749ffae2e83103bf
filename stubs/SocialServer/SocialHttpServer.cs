// Stand-in for the game's social (friends) server: users, friend requests, statuses with rooms, profile backups
// and claim codes, kept in memory and served over HTTP on loopback to the POSTs the scripts' SocialControl makes.
// Given a file, users and friend links are loaded from it at the start and written to it when they change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace SocialServer
{
    public class SocialHttpServer
    {
        class User
        {
            public int Id, Level = 1, Prestige, Status;
            public string Hash, Name, Pic = DefaultPic, Room = "";
            public DateTime Seen;
        }

        class Link { public int From, To; public bool Accepted; }

        class Saved { public List<User> Users; public List<Link> Links; }

        // 8x8 grey PNG shown until a user backs up a picture of their own.
        const string DefaultPic = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAYAAADED76LAAAAEklEQVR42mNoaGj4jw8zjAwFADU2n8GJEkJFAAAAAElFTkSuQmCC";
        const int MaxFriends = 40;
        // Clients refresh their status every 290 s; one not refreshed for longer is shown offline.
        static readonly TimeSpan StatusLifetime = TimeSpan.FromSeconds(300);
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

        readonly string host;
        readonly Dictionary<string, string> claimCodes;
        readonly List<User> users = new List<User>();
        readonly List<Link> links = new List<Link>();
        readonly string file;
        string saved;
        HttpListener listener;
        Thread thread;

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://" + host + ":" + Port + "/social/"; } }

        public SocialHttpServer(string host, int port, IDictionary<string, string> claimCodes, string file = null)
        {
            this.host = host;
            Port = port;
            this.claimCodes = new Dictionary<string, string>(claimCodes ?? new Dictionary<string, string>());
            if ((this.file = file) == null || !File.Exists(file)) return;
            var s = JsonSerializer.Deserialize<Saved>(saved = File.ReadAllText(file), Json);
            users.AddRange(s.Users);
            links.AddRange(s.Links);
        }

        public void Start()
        {
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.TryParse(host, out var ip) ? ip : IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://" + host + ":" + Port + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (ObjectDisposedException) { }
            thread?.Join(2000);
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string reply;
                    lock (users)
                    {
                        reply = Handle(Path.GetFileName(ctx.Request.Url.AbsolutePath), ParseForm(body));
                        string now = file == null ? null : JsonSerializer.Serialize(new Saved { Users = users, Links = links }, Json);
                        if (now != saved) File.WriteAllText(file, saved = now);
                    }
                    if (reply == null) ctx.Response.StatusCode = 404;
                    byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "not found");
                    ctx.Response.ContentType = "text/plain; charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception e) { Console.Error.WriteLine("social server: " + e.Message); try { ctx.Response.Abort(); } catch { } }
            }
        }

        static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        // ':' and ';' separate the fields of the get-friends reply, so they are kept out of names and rooms.
        static string Clean(string s) { return (s ?? "").Replace(":", "").Replace(";", ""); }

        static string Field(Dictionary<string, string> form, string key) { return form.TryGetValue(key, out var v) ? v : ""; }

        User ById(string id) { return int.TryParse(id, out int n) ? users.Find(u => u.Id == n) : null; }

        User ByHash(string hash) { return hash.Length == 0 ? null : users.Find(u => u.Hash == hash); }

        // The hash must belong to the user id the request names.
        User Auth(Dictionary<string, string> form)
        {
            User u = ByHash(Field(form, "hash"));
            return u != null && u.Id.ToString() == Field(form, "userid") ? u : null;
        }

        Link LinkBetween(int a, int b) { return links.Find(l => (l.From == a && l.To == b) || (l.From == b && l.To == a)); }

        int LinkCount(int id) { return links.Count(l => l.From == id || l.To == id); }

        User NewUser(string hash)
        {
            var u = new User { Id = users.Count + 1, Hash = hash };
            u.Name = "Player" + u.Id;
            users.Add(u);
            return u;
        }

        string Handle(string script, Dictionary<string, string> form)
        {
            User me, other;
            Link link;
            switch (script)
            {
                case "create-user.php":
                    // With a hash the caller already holds, the account for that hash is answered by its id alone.
                    string given = Field(form, "hash");
                    if (given.Length > 0)
                        return (ByHash(given) ?? NewUser(given)).Id.ToString();
                    me = NewUser(Guid.NewGuid().ToString("N"));
                    return me.Id + ":" + me.Hash;
                case "check-user.php":
                    // "id:" and the saved game; backups here hold the profile only, so no saved game follows.
                    me = ByHash(Field(form, "hash"));
                    return me == null ? "-1" : me.Id + ":";
                case "set-status.php":
                    me = ByHash(Field(form, "hash"));
                    if (me == null || !int.TryParse(Field(form, "status"), out int status) || status < 0 || status > 2)
                        return "-1";
                    me.Status = status;
                    me.Room = Clean(Field(form, "game"));
                    me.Seen = DateTime.UtcNow;
                    return "1";
                case "get-friends.php":
                    if ((me = Auth(form)) == null) return "-1";
                    var sb = new StringBuilder();
                    foreach (Link l in links.Where(l => l.From == me.Id || l.To == me.Id))
                    {
                        User f = users.Find(u => u.Id == (l.From == me.Id ? l.To : l.From));
                        bool online = f.Status != 0 && DateTime.UtcNow - f.Seen < StatusLifetime;
                        // fstatus: 1 friends, 0 my request awaiting them, 4 their request awaiting me.
                        int fstatus = l.Accepted ? 1 : l.From == me.Id ? 0 : 4;
                        sb.Append(f.Id).Append(':').Append(f.Pic).Append(':').Append(online ? f.Status : 0).Append(':')
                          .Append(f.Name).Append(':').Append(online ? f.Room : "").Append(':').Append(f.Prestige).Append(':')
                          .Append(f.Level).Append(':').Append(fstatus).Append(';');
                    }
                    return sb.ToString();
                case "add-friend.php":
                    // 5 request sent, 2 my list full, 3 their list full, 4 already added (or myself), 6 no such user.
                    if ((me = Auth(form)) == null) return "-1";
                    if ((other = ById(Field(form, "otherid"))) == null) return "6";
                    if (other == me || LinkBetween(me.Id, other.Id) != null) return "4";
                    if (LinkCount(me.Id) >= MaxFriends) return "2";
                    if (LinkCount(other.Id) >= MaxFriends) return "3";
                    links.Add(new Link { From = me.Id, To = other.Id });
                    return "5";
                case "accept-friend.php":
                    // 5 accepted, 4 no request from them awaiting me, 6 no such user.
                    if ((me = Auth(form)) == null) return "-1";
                    if ((other = ById(Field(form, "otherid"))) == null) return "6";
                    link = LinkBetween(me.Id, other.Id);
                    if (link == null || link.Accepted || link.From != other.Id) return "4";
                    link.Accepted = true;
                    return "5";
                case "delete-friend.php":
                    // 5 removed (a friend, my request or theirs), 4 nothing between us, 6 no such user.
                    if ((me = Auth(form)) == null) return "-1";
                    if ((other = ById(Field(form, "otherid"))) == null) return "6";
                    link = LinkBetween(me.Id, other.Id);
                    if (link == null) return "4";
                    links.Remove(link);
                    return "5";
                case "backup-data.php":
                    if ((me = Auth(form)) == null) return "-1";
                    if (int.TryParse(Field(form, "rank"), out int rank)) me.Level = rank;
                    if (int.TryParse(Field(form, "prestige"), out int prestige)) me.Prestige = prestige;
                    if (Field(form, "display_name").Length > 0) me.Name = Clean(Field(form, "display_name"));
                    if (Field(form, "pic").Length > 0) me.Pic = Clean(Field(form, "pic"));
                    return "1";
                case "claim-code.php":
                    // The request names no user, so a code stays valid for every claim.
                    return claimCodes.TryGetValue(Field(form, "code").Trim(), out string prize) ? prize : "-1";
            }
            return null;
        }
    }
}
