// Stand-in for the Windows app service API, with only what the launcher calls. A service registers by
// writing its loopback port into "<PackageFamilyName>.<AppServiceName>" in the temp folder; a message
// goes over TCP as its pair count and pairs, and the service answers each with one byte: a Success
// response, where no answer is a Failure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Windows.Foundation.Collections
{
    public class ValueSet : Dictionary<string, object>
    {
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppServiceUnavailable
    }

    public enum AppServiceClosedStatus
    {
        Completed,
        Unknown
    }

    public enum AppServiceResponseStatus
    {
        Success,
        Failure
    }

    public class AppServiceResponse
    {
        public AppServiceResponseStatus Status { get; internal set; }
    }

    public class AppServiceClosedEventArgs
    {
        public AppServiceClosedStatus Status { get; internal set; }
    }

    public class AppServiceConnection
    {
        private NetworkStream stream;

        public string AppServiceName { get; set; }

        public string PackageFamilyName { get; set; }

        public event Action<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        public async Task<AppServiceConnectionStatus> OpenAsync()
        {
            try
            {
                var port = int.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), PackageFamilyName + "." + AppServiceName)));
                var client = new TcpClient();
                await client.ConnectAsync(IPAddress.Loopback, port);
                stream = client.GetStream();
                return AppServiceConnectionStatus.Success;
            }
            catch (Exception)
            {
                return AppServiceConnectionStatus.AppServiceUnavailable;
            }
        }

        public async Task<AppServiceResponse> SendMessageAsync(Foundation.Collections.ValueSet message)
        {
            var status = AppServiceClosedStatus.Unknown;
            try
            {
                var writer = new BinaryWriter(stream);
                writer.Write(message.Count);
                foreach (var pair in message)
                {
                    writer.Write(pair.Key);
                    // Each value goes out as its ToString() text, so the service gets only
                    // strings, unlike the Windows API, which carries typed values.
                    writer.Write(pair.Value.ToString());
                }
                writer.Flush();
                if (await stream.ReadAsync(new byte[1], 0, 1) > 0)
                {
                    // This response has no Message, unlike the Windows AppServiceResponse, which
                    // carries the reply ValueSet.
                    return new AppServiceResponse { Status = AppServiceResponseStatus.Success };
                }
                status = AppServiceClosedStatus.Completed;
            }
            catch (IOException)
            {
            }
            ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs { Status = status });
            return new AppServiceResponse { Status = AppServiceResponseStatus.Failure };
        }
    }
}
