/*
 * Forwards key/value pairs from the command line to a packaged app service. Main checks the
 * argument count, then runs SendAppServiceMessage on a worker task and waits at most 10 seconds,
 * cancelling the token on timeout. SendAppServiceMessage retries opening the connection once a
 * second until it opens or is cancelled, then sends each pair as its own message in argument
 * order. Connection_ServiceClosed logs how the other side ended the connection and throws unless
 * it completed normally.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.AppService;

namespace TbtControlCenterToastLauncher
{
    class Program
    {
        static AppServiceConnection connection = null;
        static TbtServiceUtilities.Logger log = new TbtServiceUtilities.Logger(TraceLevel.Info, "TbtToastLauncherApp");

        static void Main(string[] args)
        {
            try
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                // Arguments are the service name, the package family name, then key/value pairs,
                // so one pair already needs four arguments.
                if (args.Length < 4)
                {
                    log.LogErr("The number of parameters should be at least 4");
                    return;
                }

                // An odd count would leave a key without a value; five arguments are rejected
                // here, six give two pairs.
                if (args.Length % 2 != 0)
                {
                    log.LogErr("The number of parameters should be even number");
                    return;
                }

                using (var ct = new CancellationTokenSource())
                {
                    // Wait returns false after 10 seconds without stopping the task; an exception
                    // thrown inside the task comes out of Wait as an AggregateException and lands
                    // in the catch below.
                    if (!Task.Run(async () => { await SendAppServiceMessage(args, ct.Token); }).Wait(TimeSpan.FromSeconds(10)))
                    {
                        log.LogErr("Failed to send the message, timeouted 10s");
                        // Cancelling only stops further open attempts; the token is not checked
                        // while messages are sent.
                        ct.Cancel();
                    }
                }
            }
            catch (Exception ex)
            {

                log.LogErr($"Failed to send app message with exception {ex}");
            }
        }

        private static async Task SendAppServiceMessage(string[] args, CancellationToken ct)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            log.LogInfo($"Starting to send the message: {String.Join(" ", args)}");

            connection = new AppServiceConnection();
            connection.AppServiceName = args[0];
            connection.PackageFamilyName = args[1];
            connection.ServiceClosed += Connection_ServiceClosed;

            var opened = false;
            // i only numbers attempts in the log; a failed open waits one second before the next
            // try.
            for (int i = 1; !ct.IsCancellationRequested; i++)
            {
                log.LogInfo($"Starting trial number - {i}");

                if (await connection.OpenAsync() != AppServiceConnectionStatus.Success)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    continue;
                }
                opened = true;
                break;
            }

            // Reached only when cancellation came before any open succeeded, so nothing is sent.
            if (!opened)
            {
                return;
            }

            log.LogInfo("Success in opening connection, starting sending messages");

            // Pairs start at index 2 and step by two; a failed send is logged and the remaining
            // pairs are still sent.
            for (var i = 2; i < args.Length; i += 2)
            {
                var message = new Windows.Foundation.Collections.ValueSet();
                message.Add(args[i], args[i + 1]);
                if ((await connection.SendMessageAsync(message)).Status != AppServiceResponseStatus.Success)
                {
                    log.LogErr($"Failed to send value set - {args[i]}:{args[i + 1]}");
                    continue;
                }

                log.LogInfo($"sent value set - {args[i]}:{args[i + 1]}");
            }
        }

        private static void Connection_ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            log.LogInfo($"The other side had closed connection, reason: {args.Status}");

            if (args.Status == AppServiceClosedStatus.Completed)
            {
                log.LogInfo("Connection is closed after successful handle");
            }
            else
            {
                log.LogErr($"The HSA closed connected unexpectedly with status {args.Status}");
                throw new Exception($"The HSA closed connected unexpectedly with status {args.Status}");
            }
        }
    }
}
