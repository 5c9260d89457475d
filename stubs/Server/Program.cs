// Stand-in for the game's server as its own program: GameServer listening on TCP on this machine.
// Usage: dotnet run --project stubs/Server -- <port> [seed]
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Netrunner.Client;
using Netrunner.Engine;

var port = int.Parse(args[0]);
var server = new GameServer(new CardDatabase(), args.Length > 1 ? int.Parse(args[1]) : Environment.TickCount);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Server {NetrunnerGlobals.ServerVersion} listening on 127.0.0.1:{port}");

while (true)
{
    while (listener.Pending())
    {
        server.AddConnection(new TcpConnection(listener.AcceptTcpClient()));
        Console.WriteLine("Client connected");
    }
    server.Update();
    Thread.Sleep(10);
}
