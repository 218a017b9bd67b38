// Stand-in for the application server (not rebuilt): a net.tcp service of IKNmTraslWCF on the
// loopback address. Start: dotnet run --project stubs/AppServer -- PORT [IDLE_SECONDS]
using System;
using System.Threading;
using AppServer;

int port = int.Parse(args[0]);
int idleSeconds = args.Length > 1 ? int.Parse(args[1]) : 600;
var host = new AppServerHost(port, idleSeconds, Console.Out);
Console.WriteLine($"net.tcp://localhost:{host.Port}/IKNmTraslWCF");
Thread.Sleep(Timeout.Infinite);
