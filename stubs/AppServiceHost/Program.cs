// Stand-in for the packaged app that offers the app service: "AppServiceHost <AppServiceName>
// <PackageFamilyName>" listens on loopback, registers its port as the Windows stand-in reads it,
// prints each pair it receives as key=value and answers each message.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AppServiceHost
{
    class Program
    {
        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            File.WriteAllText(Path.Combine(Path.GetTempPath(), args[1] + "." + args[0]), ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new BinaryReader(stream);
                    try
                    {
                        while (true)
                        {
                            for (var count = reader.ReadInt32(); count > 0; count--)
                            {
                                Console.WriteLine($"{reader.ReadString()}={reader.ReadString()}");
                            }
                            stream.WriteByte(1);
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
