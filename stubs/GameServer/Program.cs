// Stand-in for the game's PHP server: run as root, since it listens on port 80.
using System;
using Microsoft.Extensions.Hosting;

var server = GameServer.Start();
Console.WriteLine("Oyun sunucusu (stand-in): http://localhost/oyun/");
server.WaitForShutdown();
