// The start: builds the scene, registers it for scene reloads, runs the host loop in real time and
// turns each line of standard input into the player's input; "wait <seconds>" waits.
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Host.scene = Scene.build;
        Host.load();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string input = line.Trim();
                if (input.StartsWith("wait "))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(input.Substring(5), CultureInfo.InvariantCulture)));
                }
                else if (input.Length > 0)
                {
                    Host.post(() => Scene.input(input));
                }
            }
            Host.post(() => Scene.quit = true);
        }) { IsBackground = true }.Start();
        Host.run(() => Scene.quit);
    }
}
