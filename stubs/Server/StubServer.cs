// Stand-in for the game's two servers, on one loopback port: the Firebase Realtime Database
// (/db/: one JSON tree with a log of its writes) and the account web server (/php/*.php: accounts,
// money and friendships, kept in memory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Firebase.Database;

public sealed class StubServer
{
    const int KeptWrites = 20000;

    readonly TcpListener listener;
    readonly object gate = new object();
    object root;
    long seq;
    readonly List<(long seq, string path, object value)> writes = new List<(long, string, object)>();

    sealed class Account
    {
        public string password, nickname;
        public long duit = 1000, menang, kalah, gems = 5;
    }

    readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    readonly List<(int id, string a, string b)> friends = new List<(int, string, string)>();
    int nextFriendId = 1;

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 7070;
        new StubServer(port);
        Console.WriteLine("stub server on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public StubServer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Stop();
    }

    // The tree as it is now, for a look from outside.
    public object Get(string path)
    {
        lock (gate) return Tree.Get(root, Tree.Split(path));
    }

    // A write made as another client would make it.
    public void Set(string path, object value)
    {
        lock (gate) Apply(path, Tree.Normalize(value));
    }

    void Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return;
            }
            client.NoDelay = true;
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    // Plain HTTP/1.1 with keep-alive: a request line, headers, a body of Content-Length bytes.
    void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            var reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    string requestLine = ReadLine(stream);
                    if (string.IsNullOrEmpty(requestLine)) return;
                    int length = 0;
                    string header;
                    while (!string.IsNullOrEmpty(header = ReadLine(stream)))
                    {
                        if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header.Substring(15).Trim());
                    }
                    string body = Encoding.UTF8.GetString(reader.ReadBytes(length));
                    var target = new Uri("http://127.0.0.1" + requestLine.Split(' ')[1]);
                    string answer;
                    int status = 200;
                    try
                    {
                        lock (gate) answer = target.AbsolutePath.StartsWith("/db") ? Database(target.Query, body) : Accounts(target.AbsolutePath, body);
                    }
                    catch (Exception e)
                    {
                        status = 500;
                        answer = e.Message;
                    }
                    byte[] content = Encoding.UTF8.GetBytes(answer);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + content.Length + "\r\n\r\n");
                    stream.Write(head.Concat(content).ToArray());
                }
            }
            catch (IOException)
            {
            }
        }
    }

    static string ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        int b;
        while ((b = stream.ReadByte()) >= 0 && b != '\n')
        {
            if (b != '\r') line.Append((char)b);
        }
        return b < 0 && line.Length == 0 ? null : line.ToString();
    }

    void Apply(string path, object value)
    {
        root = Tree.Set(root, Tree.Split(path), value);
        writes.Add((++seq, path, value));
        if (writes.Count > KeptWrites) writes.RemoveRange(0, writes.Count - KeptWrites);
    }

    string Database(string query, string body)
    {
        string sinceField = query.Split('?', '&').FirstOrDefault(q => q.StartsWith("since="));
        long since = sinceField == null ? -1 : long.Parse(sinceField.Substring(6));
        if (body.Length > 0)
        {
            using JsonDocument doc = JsonDocument.Parse(body);
            Apply(doc.RootElement.GetProperty("p").GetString(), Tree.Read(doc.RootElement.GetProperty("v")));
        }
        var stream = new MemoryStream();
        using (var w = new Utf8JsonWriter(stream))
        {
            w.WriteStartObject();
            w.WriteNumber("seq", seq);
            if (since < 0 || (writes.Count > 0 && writes[0].seq > since + 1))
            {
                w.WritePropertyName("tree");
                Tree.Write(w, root);
            }
            else
            {
                w.WriteStartArray("ops");
                foreach (var write in writes.Where(x => x.seq > since))
                {
                    w.WriteStartObject();
                    w.WriteString("p", write.path);
                    w.WritePropertyName("v");
                    Tree.Write(w, write.value);
                    w.WriteEndObject();
                }
                w.WriteEndArray();
            }
            w.WriteEndObject();
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    string Accounts(string path, string body)
    {
        Dictionary<string, string> form = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2))
            .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
        string Field(string name) => form.TryGetValue(name, out string v) ? v : "";
        string username = Field("usernamePost");
        accounts.TryGetValue(username, out Account account);
        switch (path)
        {
            case "/php/Login.php":
                if (account == null) return "username not found";
                if (account.password != Field("passwordPost")) return "password incorrect";
                return string.Join(";", "ok", username, account.nickname, account.duit, account.menang, account.kalah, account.gems);
            case "/php/Register.php":
                if (account != null) return "username already taken";
                accounts[username] = new Account { password = Field("passwordPost"), nickname = username };
                return "ok";
            case "/php/LoginFB.php":
                if (account == null) accounts[username] = account = new Account { nickname = username };
                return string.Join(";", "ok", account.nickname, account.duit, account.menang, account.kalah, account.gems);
            case "/php/CheckFriend.php":
                return Friends(username).Any(f => f.other == Field("usernameFriend")) ? "true" : "false";
            case "/php/AddFriend.php":
                if (!Friends(username).Any(f => f.other == Field("usernameFriend"))) friends.Add((nextFriendId++, username, Field("usernameFriend")));
                return "ok";
            case "/php/FriendList.php":
                return string.Concat(Friends(username).Select(f => f.id + ";" + f.other + ";" + (accounts.TryGetValue(f.other, out Account a) ? a.nickname : f.other) + ";"));
            case "/php/DeleteFriend.php":
                friends.RemoveAll(f => f.id.ToString() == Field("friendIDPost"));
                return "ok";
        }
        if (account == null) return "username not found";
        switch (path)
        {
            case "/php/ChangeNickname.php":
                string nickname = Field("nicknamePost");
                if (accounts.Any(a => a.Key != username && a.Value.nickname == nickname)) return "Nickname already taken";
                account.nickname = nickname;
                return "Change Nickname Success";
            case "/php/UpdateDuit.php":
                account.duit += (Field("tambahPost") == "true" ? 1 : -1) * long.Parse(Field("hargaPost"));
                return account.duit.ToString();
            case "/php/UpdateWin.php":
                if (Field("menangPost") == "true") account.menang++;
                else account.kalah++;
                return "ok;" + account.menang + ";" + account.kalah;
            case "/php/UpdateGems.php":
                account.gems += long.Parse(Field("gemsPost"));
                return account.gems.ToString();
            case "/php/BeliDuit.php":
                account.duit += long.Parse(Field("duitPost"));
                account.gems -= long.Parse(Field("gemsPost"));
                return "ok;" + account.duit + ";" + account.gems;
        }
        return "not found";
    }

    IEnumerable<(int id, string other)> Friends(string username)
    {
        foreach (var f in friends)
        {
            if (f.a == username) yield return (f.id, f.b);
            else if (f.b == username) yield return (f.id, f.a);
        }
    }
}
