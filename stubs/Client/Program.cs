// Stand-in for the game client in a console: loads the plug-in and runs the commands typed or piped in.
// join | leave | server <text> | click <x> <y> | tap <x> <y> | drag <x1> <y1> <x2> <y2> | wait <seconds> | ui | quit
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

var client = new GameClient(Directory.GetCurrentDirectory()) { Output = Console.WriteLine };
client.LoadPlugin(Assembly.Load("FAiTP"));
client.Frame();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2);
    try
    {
        float[] n = words.Length > 1 && words[0] != "server"
            ? words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray()
            : Array.Empty<float>();
        switch (words[0])
        {
            case "": break;
            case "join": client.Join(); break;
            case "leave": client.Leave(); break;
            case "server": client.Server(words.Length > 1 ? words[1] : string.Empty); break;
            case "click": client.Click(n[0], n[1]); break;
            case "tap": client.Tap(n[0], n[1]); break;
            case "drag": client.Drag(n[0], n[1], n[2], n[3]); break;
            case "wait": client.Wait(n[0]); break;
            case "ui": Console.Write(client.DumpUi()); break;
            case "quit": return;
            default: Console.WriteLine("commands: join, leave, server <text>, click <x> <y>, tap <x> <y>, drag <x1> <y1> <x2> <y2>, wait <seconds>, ui, quit"); break;
        }
    }
    catch (Exception ex) when (ex is IndexOutOfRangeException or FormatException or InvalidOperationException)
    {
        Console.WriteLine("error: " + ex.Message);
    }
}
