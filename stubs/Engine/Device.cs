// Stand-in for the device: records what it showed (alerts, composers, web views, opened URLs, ...).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Device
    {
        public static readonly List<string> Shown = new List<string>();

        public static void Show(string line)
        {
            lock (Shown) Shown.Add(line);
            Console.WriteLine("[device] " + line);
        }

        public static void Clear() { lock (Shown) Shown.Clear(); }
    }
}
