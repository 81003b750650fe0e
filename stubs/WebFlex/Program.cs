// Stand-in of the WebFlex proofing server, not the real one: a small HTTP server on 127.0.0.1 that keeps
// its projects in a file and answers the module's GET requests with the XML the WebFlex functions read.
//   webflex <port> <projects file> <user:password> …
// Requests (their URLs are data in lcs.inet_konfig, see README): /create?name=&description=&template=,
// /update?id=&description=, /delete?id=, /project?id=; each with user= and password=.
// Errors: <error><code>001</code></error> wrong user or password, 005 unknown project, 010 no project name.
// The file: one line per project "P id name description template", tab separated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public class WebFlexServer
{
    readonly HttpListener _listener = new HttpListener();
    readonly string _file;
    readonly Dictionary<string, string> _users;

    public WebFlexServer(int port, string file, IEnumerable<string> users)
    {
        _file = file;
        _users = users.Select(u => u.Split(':', 2)).ToDictionary(u => u[0], u => u.Length > 1 ? u[1] : "");
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public static void Main(string[] args)
    {
        if (args.Length < 3) { Console.WriteLine("webflex <port> <soubor projektů> <uživatel:heslo> …"); return; }
        var server = new WebFlexServer(int.Parse(args[0]), args[1], args.Skip(2));
        server.Start();
        Console.WriteLine("WebFlex naslouchá na http://127.0.0.1:" + args[0] + "/");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    public void Start()
    {
        _listener.Start();
        new System.Threading.Thread(() =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><response>" + Answer(context.Request.Url.AbsolutePath.Trim('/'), context.Request.QueryString) + "</response>");
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => _listener.Close();

    static string Error(string code) => "<error><code>" + code + "</code></error>";

    string Answer(string request, System.Collections.Specialized.NameValueCollection q)
    {
        lock (_users)
        {
            if (!_users.TryGetValue(q["user"] ?? "", out string password) || password != q["password"]) return Error("001");
            var lines = File.Exists(_file) ? File.ReadAllLines(_file).Select(l => l.Split('\t')).ToList() : new List<string[]>();
            if (request == "create")
            {
                if (string.IsNullOrEmpty(q["name"])) return Error("010");
                int id = lines.Where(l => l[0] == "P").Select(l => int.Parse(l[1])).DefaultIfEmpty(0).Max() + 1;
                lines.Add(new[] { "P", id.ToString(), q["name"], q["description"] ?? "", q["template"] ?? "" });
                _Save(lines);
                return "<projectID>" + id + "</projectID>";
            }
            var project = lines.FirstOrDefault(l => l[0] == "P" && l[1] == q["id"]);
            if (project == null) return Error("005");
            if (request == "update") project[3] = q["description"] ?? "";
            if (request == "delete") lines.Remove(project);
            _Save(lines);
            return "<projectID>" + project[1] + "</projectID>";
        }
    }

    void _Save(List<string[]> lines) => File.WriteAllLines(_file, lines.Select(l => string.Join("\t", l)));
}
