// Stand-in for the firmware server: serves {id}/{version}/config.xml from files/{id}.xml and
// builds each {moduleId}_{moduleVersion}.bin.enc on request (header with version, raw length,
// encrypt type 0 and the payload's MD5; a payload that starts with the version word; a tail with
// the MD5 of header and payload). Listens on 127.0.0.1 only.
// Usage: FirmwareServer <port>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

class FirmwareServer
{
    const int PayloadLength = 1000;

    static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: FirmwareServer <port>");
            Environment.Exit(2);
        }
        string files = Path.Combine(AppContext.BaseDirectory, "files");
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("FirmwareServer on port " + args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            byte[] body = null;
            if (parts.Length == 3 && parts[2] == "config.xml")
            {
                string path = Path.Combine(files, Path.GetFileName(parts[0]) + ".xml");
                body = File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            else if (parts.Length == 3 && parts[2].EndsWith(".bin.enc"))
            {
                string name = parts[2].Substring(0, parts[2].Length - ".bin.enc".Length);
                body = BuildFirmware(name.Substring(name.LastIndexOf('_') + 1), name);
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
            Console.WriteLine("{0} {1}", context.Response.StatusCode, context.Request.Url.AbsolutePath);
        }
    }

    static byte[] BuildFirmware(string version, string seed)
    {
        uint word = 0;
        foreach (string part in version.Split('.'))
        {
            byte b;
            if (!byte.TryParse(part, out b)) return null;
            word = (word << 8) | b;
        }
        byte[] payload = new byte[PayloadLength];
        BitConverter.GetBytes(word).CopyTo(payload, 0);
        for (int i = 4; i < payload.Length; i++)
        {
            payload[i] = (byte)(seed[i % seed.Length] + i);
        }
        var o = new MemoryStream();
        var w = new BinaryWriter(o);
        w.Write(word);
        w.Write((uint)payload.Length);
        w.Write((byte)0);
        w.Write(MD5.HashData(payload));
        w.Write(payload);
        w.Write(MD5.HashData(o.ToArray()));
        return o.ToArray();
    }
}
