using System;
using UnityEngine;

/// <summary>
/// The host example: starts the game and reads commands from standard input, one a line, until
/// the input ends or the game quits. README.md lists the commands.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Host host = new Host();
        Console.Write(host.Start());
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Console.Write(host.Execute(line));
        }
        host.Stop();
    }
}
