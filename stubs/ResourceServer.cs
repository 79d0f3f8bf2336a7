// Stand-in for the online resource server of the material library, which can't be had here.
// It serves, over HTTP on 127.0.0.1, the catalog of each resource type built from a folder tree
// <root>/<type>/<Root category>/<Child category>/<files>, and the files themselves. A file
// "<name>.thumb.png" is the thumbnail of the item <name>; "<type>/version.txt" holds the type's
// version on its first line and "new" on its second when the content is new.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace MovieMaker.Stubs
{
    public class ResourceServer : IDisposable
    {
        private const string ThumbSuffix = ".thumb.png";

        private readonly string _root;
        private readonly HttpListener _listener = new HttpListener();

        public ResourceServer(string root, int port)
        {
            _root = Path.GetFullPath(root);
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string root = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            using (var server = new ResourceServer(root, port))
            {
                server.Start();
                Console.WriteLine($"Resource server on http://127.0.0.1:{port}/ serving {root}; press Enter to stop.");
                // Without a console to read (started in the background), it serves until killed.
                if (Console.ReadLine() == null)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                if (parts[0] == "types" && parts.Length == 1)
                {
                    Reply(context, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(GetTypes())));
                }
                else if (parts[0] == "catalog" && parts.Length == 2 && Directory.Exists(Path.Combine(_root, parts[1])))
                {
                    Reply(context, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(GetCatalog(parts[1]))));
                }
                else if (parts[0] == "files" && parts.Length > 1 && IsServed(Path.GetFullPath(Path.Combine(_root, Path.Combine(parts.Skip(1).ToArray())))))
                {
                    Reply(context, "application/octet-stream", File.ReadAllBytes(Path.Combine(_root, Path.Combine(parts.Skip(1).ToArray()))));
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        }

        private bool IsServed(string path)
        {
            return path.StartsWith(_root + Path.DirectorySeparatorChar) && File.Exists(path);
        }

        private static void Reply(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private IEnumerable<object> GetTypes()
        {
            foreach (var type in Directory.GetDirectories(_root).OrderBy(d => d))
            {
                string versionFile = Path.Combine(type, "version.txt");
                string[] lines = File.Exists(versionFile) ? File.ReadAllLines(versionFile) : new string[0];
                yield return new
                {
                    Type = Path.GetFileName(type),
                    Version = lines.FirstOrDefault() ?? "0",
                    IsNew = lines.Skip(1).Any(l => l.Trim() == "new"),
                };
            }
        }

        private object GetCatalog(string type)
        {
            return Directory.GetDirectories(Path.Combine(_root, type)).OrderBy(d => d).Select(root => new
            {
                Name = Path.GetFileName(root),
                Children = Directory.GetDirectories(root).OrderBy(d => d).Select(child => new
                {
                    Name = Path.GetFileName(child),
                    Items = Directory.GetFiles(child).Where(f => !f.EndsWith(ThumbSuffix)).OrderBy(f => f).Select(file => new
                    {
                        Name = Path.GetFileName(file),
                        Url = ToUrl(file),
                        Thumb = File.Exists(file + ThumbSuffix) ? ToUrl(file + ThumbSuffix) : null,
                    }).ToList(),
                }).ToList(),
            }).ToList();
        }

        private string ToUrl(string file)
        {
            return "files/" + string.Join("/", Path.GetRelativePath(_root, file).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));
        }
    }
}
