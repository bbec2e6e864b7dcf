using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share one display and WinForms state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NotJustBrowsing.Tests
{
  /// <summary>
  /// Files the tests write into a folder of their own, also served on loopback.
  /// </summary>
  public class TestSite : IDisposable
  {
    public readonly string Folder;
    public readonly string HttpRoot;
    private HttpListener listener;

    public TestSite()
    {
      Folder = Path.Combine(Path.GetTempPath(), "njb-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Folder);
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      HttpRoot = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
      probe.Stop();
      listener = new HttpListener();
      listener.Prefixes.Add(HttpRoot);
      listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Writes the file and returns its file address.
    /// </summary>
    public string Write(string name, string text)
    {
      File.WriteAllText(Path.Combine(Folder, name), text);
      return FileUrl(name);
    }

    public string WriteImage(string name, Color color, int width, int height)
    {
      using (Bitmap bmp = new Bitmap(width, height))
      {
        using (Graphics g = Graphics.FromImage(bmp))
          g.Clear(color);
        bmp.Save(Path.Combine(Folder, name), ImageFormat.Png);
      }
      return FileUrl(name);
    }

    public string FileUrl(string name)
    {
      return new Uri(Path.Combine(Folder, name)).AbsoluteUri;
    }

    private void Serve()
    {
      try
      {
        while (true)
        {
          HttpListenerContext ctx = listener.GetContext();
          string path = Path.Combine(Folder, ctx.Request.Url.AbsolutePath.TrimStart('/'));
          if (File.Exists(path))
          {
            byte[] body = File.ReadAllBytes(path);
            ctx.Response.OutputStream.Write(body, 0, body.Length);
          }
          else
            ctx.Response.StatusCode = 404;
          ctx.Response.Close();
        }
      }
      catch (Exception)
      {
        // the listener was stopped
      }
    }

    /// <summary>
    /// Pumps the window messages until the condition holds, for 15 s at most.
    /// </summary>
    public static bool WaitFor(Func<bool> condition)
    {
      DateTime end = DateTime.Now.AddSeconds(15);
      while (!condition() && DateTime.Now < end)
      {
        Application.DoEvents();
        Thread.Sleep(20);
      }
      return condition();
    }

    public static T Find<T>(Control parent, string name) where T : Control
    {
      return (T)parent.Controls.Find(name, true)[0];
    }

    public void Dispose()
    {
      listener.Close();
      Directory.Delete(Folder, true);
    }
  }
}
