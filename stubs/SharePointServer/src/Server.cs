// Stand-in for a SharePoint 2007 server: an HttpListener on 127.0.0.1 that answers, over the stand-in object
// model (stubs/SharePoint), the SOAP web services under <web>/_vti_bin/*.asmx, the FrontPage RPC methods under
// /_vti_bin/_vti_aut/author.dll and GET of files. Every request opens the store afresh.
// Sign-in is not rebuilt: a request must carry Basic credentials (a 401 asks for them), whose user name is
// taken as the caller's login; the password is not checked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.StandIn;

namespace SharePointServer
{
  public class Server : IDisposable
  {
    internal static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private readonly HttpListener m_listener = new HttpListener();
    private Thread m_thread;

    public Server(int port)
    {
      Port = port;
      m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public int Port { get; private set; }

    public void Start()
    {
      m_listener.Start();
      m_thread = new Thread(Listen) { IsBackground = true, Name = "SharePoint stand-in" };
      m_thread.Start();
    }

    public void Dispose()
    {
      if (m_listener.IsListening)
      {
        m_listener.Stop();
      }
      m_listener.Close();
    }

    private void Listen()
    {
      while (m_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = m_listener.GetContext();
        }
        catch (Exception)
        {
          return;
        }
        ThreadPool.QueueUserWorkItem(state => Handle((HttpListenerContext)state), context);
      }
    }

    private void Handle(HttpListenerContext context)
    {
      HttpListenerResponse response = context.Response;
      try
      {
        string login = Login(context.Request);
        if (login == null)
        {
          response.StatusCode = 401;
          response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
          return;
        }
        response.AddHeader("MicrosoftSharePointTeamServices", Operations.Version);
        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
        int vti = path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase);
        // Any request method outside _vti_bin is answered here by reading the file, not only GET;
        // SharePoint also takes WebDAV writes such as PUT at these URLs.
        if (vti < 0)
        {
          GetFile(context, path);
          return;
        }
        string service = path.Substring(vti + "/_vti_bin/".Length);
        SPWeb web = OpenWeb(context.Request.Url, vti == 0 ? "/" : path.Substring(0, vti));
        if (web == null)
        {
          Send(response, 404, "text/plain", "There is no web at " + path.Substring(0, vti));
        }
        else if (service.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
        {
          Answer(context, new Operations(web, context.Request.Url, login), service.Substring(0, service.Length - 5));
        }
        else if (string.Equals(service, "_vti_aut/author.dll", StringComparison.OrdinalIgnoreCase))
        {
          FrontPage(context, new Operations(web, context.Request.Url, login));
        }
        else
        {
          Send(response, 404, "text/plain", "No such service: " + service);
        }
      }
      catch (Exception ex)
      {
        Send(response, 500, "text/plain", ex.ToString());
      }
      finally
      {
        response.Close();
      }
    }

    /// <summary>The user name of the request's Basic credentials, or null when it has none.</summary>
    private static string Login(HttpListenerRequest request)
    {
      string header = request.Headers["Authorization"];
      if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
      {
        return null;
      }
      string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
      int colon = pair.IndexOf(':');
      return colon < 0 ? pair : pair.Substring(0, colon);
    }

    /// <summary>The web whose server-relative URL is exactly path, or null.</summary>
    internal static SPWeb OpenWeb(Uri requestUrl, string path)
    {
      try
      {
        SPWeb web = new SPSite(requestUrl.GetLeftPart(UriPartial.Authority) + path).OpenWeb();
        return ContentStore.SamePath(web.ServerRelativeUrl, path) ? web : null;
      }
      catch (FileNotFoundException)
      {
        return null;
      }
    }

    /// <summary>A SOAP 1.1 call: the operation is the first element of the body, its parameters its children.</summary>
    private static void Answer(HttpListenerContext context, Operations operations, string service)
    {
      XDocument request;
      using (Stream stream = context.Request.InputStream)
      {
        request = XDocument.Load(stream);
      }
      // The operation is taken from the body's first element and the SOAPAction header is never
      // read, while ASP.NET web services route on SOAPAction by default. Only a SOAP 1.1 envelope
      // is found here, whereas ASP.NET services also answer SOAP 1.2.
      XElement call = request.Root.Element(Soap + "Body").Elements().First();
      XElement answer;
      try
      {
        answer = operations.Call(service, call.Name.LocalName, call);
      }
      catch (Exception ex)
      {
        Exception cause = ex is System.Reflection.TargetInvocationException ? ex.InnerException : ex;
        XElement fault = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"),
          new XElement("faultstring", "Exception of type 'Microsoft.SharePoint.SoapServer.SoapServerException' was thrown."),
          new XElement("detail", new XElement(Operations.SharePointSoap + "errorstring", cause.Message)));
        Send(context.Response, 500, "text/xml; charset=utf-8", Envelope(fault));
        return;
      }
      if (operations.Cookie != null)
      {
        context.Response.SetCookie(operations.Cookie);
      }
      Send(context.Response, 200, "text/xml; charset=utf-8", Envelope(answer));
    }

    private static string Envelope(XElement content)
    {
      // The answer here carries no XML declaration, unlike an ASP.NET web service's answer, which
      // starts with one.
      return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
        new XElement(Soap + "Body", content))).ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>A FrontPage RPC call: a form post "method=name:version&amp;…", answered as an RPC packet.</summary>
    private static void FrontPage(HttpListenerContext context, Operations operations)
    {
      MemoryStream posted = new MemoryStream();
      context.Request.InputStream.CopyTo(posted);
      byte[] bytes = posted.ToArray();
      // the form ends at the first line feed; what follows is the document of "put document"
      int end = Array.IndexOf(bytes, (byte)'\n');
      string body = Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end);
      operations.Document = end < 0 ? null : bytes.Skip(end + 1).ToArray();
      Dictionary<string, string> form = new Dictionary<string, string>();
      foreach (string pair in body.Split('&'))
      {
        int equals = pair.IndexOf('=');
        if (equals > 0)
        {
          form[pair.Substring(0, equals)] = HttpUtility.UrlDecode(pair.Substring(equals + 1));
        }
      }
      string method = form.ContainsKey("method") ? form["method"] : "";
      string packet = operations.FrontPage(method.Split(':')[0], form);
      Send(context.Response, 200, "application/x-vermeer-rpc", "<html><head><title>vermeer RPC packet</title></head>\n<body>\n<p>method=" + HttpUtility.HtmlEncode(method) + "\n" + packet + "</body>\n</html>\n");
    }

    /// <summary>GET of a file of a document library.</summary>
    private static void GetFile(HttpListenerContext context, string path)
    {
      byte[] content = null;
      try
      {
        SPFile file = new SPSite(context.Request.Url.GetLeftPart(UriPartial.Authority) + path).OpenWeb().GetFile(path);
        content = file == null ? null : file.OpenBinary();
      }
      catch (FileNotFoundException)
      {
        content = Operations.StoredFile(context.Request.Url, path);
      }
      if (content == null)
      {
        Send(context.Response, 404, "text/plain", "404 NOT FOUND " + path);
        return;
      }
      // Every file is sent here as application/octet-stream, whereas SharePoint gives a content
      // type that follows the file's extension.
      context.Response.ContentType = "application/octet-stream";
      context.Response.ContentLength64 = content.Length;
      context.Response.OutputStream.Write(content, 0, content.Length);
    }

    private static void Send(HttpListenerResponse response, int status, string contentType, string text)
    {
      byte[] content = new UTF8Encoding(false).GetBytes(text);
      response.StatusCode = status;
      response.ContentType = contentType;
      response.ContentLength64 = content.Length;
      response.OutputStream.Write(content, 0, content.Length);
    }
  }
}
