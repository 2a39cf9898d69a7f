// The device program's start: boots the app on the device and reads typed commands.
using System;

namespace Pelrevio.Device
{
    static class Program
    {
        static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : ".device";
            var server = new Uri(Environment.GetEnvironmentVariable("PELREVIO_SERVER") ?? "http://127.0.0.1:5082");
            var device = new AndroidDevice(data, server);
            Console.WriteLine(AndroidDevice.Commands);
            Console.WriteLine(device.Start());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine(device.Do(line));
            }
        }
    }
}
