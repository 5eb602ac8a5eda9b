// Stand-in for the product-update server: serves a products XML file over HTTP on 127.0.0.1.
// Usage: dotnet run --project stubs/ProductsServer -- PORT [FILE]
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ProductsServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: ProductsServer PORT [FILE]");
                return 2;
            }
            var file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "products.xml");

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Serving {file} on http://127.0.0.1:{port}/");

            while (true)
            {
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes(File.ReadAllText(file));
                context.Response.ContentType = "application/xml";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
