// Stand-in for the app's backend/media server: `MediaServer <folder> <port>` (port 0 = a free one).
using System;
using System.Globalization;
using System.Threading;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: MediaServer <folder> <port>");
            return 2;
        }
        MediaServer server = MediaServer.Start(args[0], int.Parse(args[1], CultureInfo.InvariantCulture), true);
        Console.WriteLine("listening " + server.BaseUrl);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
