// Stand-in for the servers the game's web forms post to (the newsletter service and the game backend,
// not rebuilt): a plain HTTP server on this machine that answers the two paths the code calls.
//   POST /emailsignup                  the newsletter signup: 200 for a well-formed email_address, 400
//                                      for a malformed one; each signup is logged.
//   POST /v1/trivia/reportMatchRating  the Match rating form: the posted fields are logged; the reply is
//                                      a JSON object.
// Any other path gets 404. The UnityWebRequest stand-in sends its requests here, keeping their path, when
// GAMES_SERVER_URL holds this server's base URL.
//   dotnet run --project stubs/Backend -- [http://127.0.0.1:5080/]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public class BackendServer : IDisposable
{
    public const string DefaultUrl = "http://127.0.0.1:5080/";

    static readonly Regex s_Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

    readonly HttpListener listener = new HttpListener();
    readonly TextWriter log;

    // Listens on url (a base URL ending in '/') and logs to log; requests are answered on a thread of its own.
    public BackendServer(string url, TextWriter log)
    {
        this.log = TextWriter.Synchronized(log);
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(Serve) { IsBackground = true, Name = "BackendServer" }.Start();
    }

    public static int Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : DefaultUrl;
        using (new BackendServer(url.EndsWith("/") ? url : url + "/", Console.Out))
        {
            Console.WriteLine("Backend stand-in listening on " + url + " (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
        return 0;
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return;
            }
            Answer(context);
        }
    }

    void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        Dictionary<string, string> form = ReadForm(request);
        int status;
        string reply;
        switch (request.HttpMethod + " " + request.Url.AbsolutePath)
        {
            case "POST /emailsignup":
                string email;
                form.TryGetValue("email_address", out email);
                status = email != null && s_Email.IsMatch(email) ? 200 : 400;
                reply = status == 200 ? "subscribed" : "invalid email address";
                log.WriteLine("signup " + status + " " + Fields(form));
                break;
            case "POST /v1/trivia/reportMatchRating":
                status = 200;
                reply = "{\"status\":\"ok\"}";
                log.WriteLine("reportMatchRating " + Fields(form));
                break;
            default:
                status = 404;
                reply = "not found";
                log.WriteLine("404 " + request.HttpMethod + " " + request.Url.AbsolutePath);
                break;
        }
        byte[] body = Encoding.UTF8.GetBytes(reply);
        context.Response.StatusCode = status;
        context.Response.ContentType = reply.StartsWith("{") ? "application/json" : "text/plain";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    // The fields of a url-encoded form body, in the order posted.
    static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        string body;
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return form;
    }

    static string Fields(Dictionary<string, string> form)
    {
        List<string> fields = new List<string>();
        foreach (KeyValuePair<string, string> field in form)
        {
            fields.Add(field.Key + "=" + field.Value);
        }
        return string.Join(" ", fields);
    }

    public void Dispose()
    {
        listener.Close();
    }
}
