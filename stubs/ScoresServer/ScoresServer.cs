// Stand-in for the scores web API (a sign-in and game server), not the real one: HTTP on loopback, answering the
// kiosk's form posts from an accounts file (stubs/accounts.csv: email,password,name,UserID) and the scores
// recorded since it started. Run: ScoresServer <port> <accounts file>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

public sealed class ScoresServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly List<string[]> accounts;
    // activation → UserID → best score
    readonly Dictionary<string, Dictionary<string, int>> scores = new Dictionary<string, Dictionary<string, int>>();

    public ScoresServer(int port, string accountsFile)
    {
        accounts = File.ReadAllLines(accountsFile).Skip(1).Select(line => line.Split(',')).ToList();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        using (new ScoresServer(int.Parse(args[0]), args[1]))
        {
            Console.WriteLine("Scores stand-in listening on http://127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public void Dispose() => listener.Close();

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            (int code, object body) = Reply(context.Request.Url.AbsolutePath, form, context.Request.Headers["Authorization"]);
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = code;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    (int, object) Reply(string path, NameValueCollection form, string authorization)
    {
        string[] needed = path == "/login" ? new[] { "email", "password" } : path == "/submit-score" ? new[] { "ActivationId", "score" }
            : path == "/all-users" ? new[] { "ActivationId" } : null;
        if (needed == null)
        {
            return Refusal(404, "No such address");
        }
        string missing = needed.FirstOrDefault(field => string.IsNullOrEmpty(form[field]));
        if (missing != null)
        {
            return Refusal(400, "The " + missing + " field is required");
        }
        if (path == "/login")
        {
            string[] account = accounts.FirstOrDefault(a => a[0] == form["email"] && a[1] == form["password"]);
            return account == null ? Refusal(401, "Wrong email or password")
                : (200, new { status = "success", code = 200, name = account[2], UserID = account[3] });
        }
        if (!scores.TryGetValue(form["ActivationId"], out Dictionary<string, int> board))
        {
            scores[form["ActivationId"]] = board = new Dictionary<string, int>();
        }
        if (path == "/all-users")
        {
            return (200, new { status = "success", code = 200, users = board.Select(s => new { Name = accounts.First(a => a[3] == s.Key)[2], Score = s.Value }) });
        }
        string[] user = accounts.FirstOrDefault(a => "Bearer " + a[3] == authorization);
        if (user == null)
        {
            return Refusal(401, "Unknown user");
        }
        if (!int.TryParse(form["score"], out int score))
        {
            return Refusal(400, "The score must be a number");
        }
        board[user[3]] = board.TryGetValue(user[3], out int best) && best > score ? best : score;
        return (200, new { status = "success", code = 200 });
    }

    static (int, object) Refusal(int code, string message) => (code, new { status = "error", code, errorMessages = new[] { message } });
}
