using System;
using System.Globalization;
using System.Threading;

namespace StandInGames
{
    /// <summary>
    /// Runs a stand-in Codemasters game from the command line, e.g.
    /// <c>mono StandInGame.exe name=dirt4 port=20777 seconds=30 speed=30 rpm=6500 gear=3</c>;
    /// it sends 60 packets a second until the time is up.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string name = "dirt4";
            int port = 20777;
            double seconds = 30;
            var packet = new CodemastersPacket { Speed = 30, Rpm = 6500, Gear = 3 };
            foreach (string arg in args)
            {
                string[] pair = arg.Split('=');
                string value = pair.Length > 1 ? pair[1] : "";
                switch (pair[0])
                {
                    case "name": name = value; break;
                    case "port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "seconds": seconds = double.Parse(value, CultureInfo.InvariantCulture); break;
                    case "speed": packet.Speed = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "rpm": packet.Rpm = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "gear": packet.Gear = int.Parse(value, CultureInfo.InvariantCulture); break;
                    default: throw new ArgumentException("unknown argument " + arg);
                }
            }

            using (var game = new StandInGame(name, port))
            {
                Console.WriteLine($"{name} running, sending to 127.0.0.1:{port} for {seconds} s: speed {packet.Speed} m/s, {packet.Rpm} RPM, gear {packet.Gear}");
                DateTime end = DateTime.Now.AddSeconds(seconds);
                while (DateTime.Now < end)
                {
                    game.Send(packet.ToBytes());
                    packet.ElapsedTime += 1f / 60;
                    packet.LapTime += 1f / 60;
                    Thread.Sleep(1000 / 60);
                }
            }
            Console.WriteLine(name + " exited");
        }
    }
}
