// The example host: serves site/ on 127.0.0.1 through the ASP.NET runtime, as the CMS would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Hosting;

public class Program
{
    public static void Main(string[] args)
    {
        // The first argument is the port, and int.Parse throws if it is not a whole number. With
        // no argument the port is 8080.
        int port = (args.Length > 0) ? int.Parse(args[0]) : 8080;
        // The site root is the parent of the program's base directory, for example the folder
        // above bin.
        string site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        // Creates the ASP.NET application in its own AppDomain, mapped to virtual path "/", and
        // returns a proxy to a Host made there. The Host type must be loadable from the site's bin
        // folder or the GAC.
        var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);

        var listener = new HttpListener();
        // Only loopback requests reach the listener. The prefix has to end in a slash.
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
        // GetContext blocks, and each request is served to the end before the next is taken, so
        // requests run one at a time.
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Serve(host, context);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            // Runs after errors too, so the client always gets a response. It keeps whatever
            // status and body were set before the exception.
            context.Response.Close();
        }
    }

    private static void Serve(Host host, HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        var body = new MemoryStream();
        // The whole body is read into memory first, because Worker tells the runtime the entity
        // body is entirely preloaded.
        request.InputStream.CopyTo(body);
        // Each header becomes a [name, value] pair. A repeated header comes back from the
        // collection's indexer as one comma-joined value.
        string[][] headers = request.Headers.AllKeys.Select(k => new[] { k, request.Headers[k] }).ToArray();

        int status;
        string[][] responseHeaders;
        byte[] responseBody = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers, body.ToArray(), out status, out responseHeaders);

        context.Response.StatusCode = status;
        // These two headers are dropped because HttpListener writes the framing itself from
        // ContentLength64 below.
        foreach (string[] header in responseHeaders.Where(h => h[0] != "Content-Length" && h[0] != "Transfer-Encoding"))
        {
            context.Response.AddHeader(header[0], header[1]);
        }
        context.Response.ContentLength64 = responseBody.Length;
        context.Response.OutputStream.Write(responseBody, 0, responseBody.Length);
    }
}

// Lives in the ASP.NET application's domain and hands it one request at a time.
public class Host : MarshalByRefObject
{
    /// <summary>
    /// Runs inside the application's domain. The runtime may finish the request on another thread,
    /// so the method blocks on Done until EndOfRequest fires. Only arrays and an int go back across
    /// the domain boundary.
    /// </summary>
    public byte[] Process(string verb, string path, string query, string[][] headers, byte[] body, out int status, out string[][] responseHeaders)
    {
        var worker = new Worker(verb, path, query, headers, body);
        HttpRuntime.ProcessRequest(worker);
        worker.Done.WaitOne();
        status = worker.Status;
        responseHeaders = worker.ResponseHeaders.ToArray();
        return worker.Output.ToArray();
    }

    /// <summary>
    /// A null lease keeps the proxy alive for the program's lifetime. Otherwise the default
    /// remoting lease would expire while idle, and later calls from Main would fail.
    /// </summary>
    public override object InitializeLifetimeService()
    {
        return null;
    }
}

public class Worker : SimpleWorkerRequest
{
    private readonly string mVerb;
    private readonly string[][] mHeaders;
    private readonly byte[] mBody;

    /// <summary>
    /// Set only by EndOfRequest. Process waits on it before reading Status, ResponseHeaders and
    /// Output.
    /// </summary>
    public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
    public readonly MemoryStream Output = new MemoryStream();
    public readonly List<string[]> ResponseHeaders = new List<string[]>();
    /// <summary>
    /// Stays 200 unless the runtime calls SendStatus.
    /// </summary>
    public int Status = 200;

    /// <summary>
    /// SimpleWorkerRequest expects the page relative to the application root, so "/api/users/5"
    /// becomes "api/users/5". The writer is null because output goes to SendResponseFromMemory
    /// instead.
    /// </summary>
    public Worker(string verb, string path, string query, string[][] headers, byte[] body) : base(path.TrimStart('/'), query, null)
    {
        mVerb = verb;
        mHeaders = headers;
        mBody = body;
    }

    public override string GetHttpVerbName() { return mVerb; }

    /// <summary>
    /// Turns a known header's index into its name and looks that name up in the same pair list as
    /// unknown headers.
    /// </summary>
    public override string GetKnownRequestHeader(int index) { return GetUnknownRequestHeader(GetKnownRequestHeaderName(index)); }

    public override string GetUnknownRequestHeader(string name)
    {
        // Matches names without regard to case and returns the first value, or null when the
        // header is absent.
        return mHeaders.Where(h => string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase)).Select(h => h[1]).FirstOrDefault();
    }

    public override string[][] GetUnknownRequestHeaders() { return mHeaders; }

    public override byte[] GetPreloadedEntityBody() { return mBody; }

    /// <summary>
    /// Together with GetPreloadedEntityBody, this makes the runtime take the body from mBody and
    /// never read more.
    /// </summary>
    public override bool IsEntireEntityBodyIsPreloaded() { return true; }

    public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }

    /// <summary>
    /// Known headers arrive as indexes and are stored by name, so Serve can copy them to the
    /// HttpListener response.
    /// </summary>
    public override void SendKnownResponseHeader(int index, string value) { ResponseHeaders.Add(new[] { GetKnownResponseHeaderName(index), value }); }

    public override void SendUnknownResponseHeader(string name, string value) { ResponseHeaders.Add(new[] { name, value }); }

    /// <summary>
    /// Each chunk is appended, so output flushed in several parts collects into one body.
    /// </summary>
    public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }

    public override void EndOfRequest() { Done.Set(); }
}
