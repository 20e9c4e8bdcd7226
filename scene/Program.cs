/*
 * Reads button words from the console on a background thread and passes them through a locked
 * queue to the main loop. Each pass presses at most one word, advances the scene one frame and
 * prints its screen only when the text has changed. When input ends, "quit" is queued, which ends
 * the loop and disposes the scene.
 */
using System;
using System.Collections.Generic;
using System.Threading;

public static class Program
{
    public static void Main()
    {
        Console.WriteLine("Buttons: host, server, client, disconnect, shuffle, draw, cardtest, login, logout, create, join CODE, quickjoin, start, leave, quit");
        var lines = new Queue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lock (lines) lines.Enqueue(line.Trim());
            lock (lines) lines.Enqueue("quit");
        }) { IsBackground = true }.Start();

        using var scene = new Scene();
        string shown = null;
        while (true)
        {
            string line = null;
            lock (lines)
                if (lines.Count > 0)
                    line = lines.Dequeue();
            if (line == "quit")
                break;
            if (!string.IsNullOrEmpty(line))
                scene.Press(line);
            scene.Frame();
            string screen = scene.Screen();
            if (screen != shown)
                Console.WriteLine($"---- screen ----\n{shown = screen}\n----------------");
            // Sleeping 16 ms gives roughly 60 passes a second.
            Thread.Sleep(16);
        }
    }
}
