/*
 * Reads name=value arguments over fixed defaults, throwing on an unknown key, then sends UDP
 * packets to the loopback port, sleeping 16 ms between rounds until the time is up. KartKraft,
 * ProjectMotorRacing and Wreckfest2 send their own frames. An F1_ name sends an F1 frame, with
 * speed turned from m/s to km/h and its frame id and session time advanced each round. Any other
 * name sends the Codemasters packet.
 */
using System;
using System.Globalization;
using System.Threading;

namespace StandInGames
{
    /// <summary>
    /// Runs a stand-in Codemasters game from the command line, e.g.
    /// <c>mono StandInGame.exe name=dirt4 port=20777 seconds=30 speed=30 rpm=6500 gear=3</c>;
    /// it sends 60 packets a second until the time is up. The F1 games (F1_2019, F1_2020, F1_24)
    /// send a frame of their packets instead, in their own format; so do KartKraft
    /// (KartKraft-Win64-Shipping), Project Motor Racing (ProjectMotorRacing) and Wreckfest 2
    /// (Wreckfest2), on lap 1.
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

            F1Packets f1 = name.StartsWith("F1_") ? new F1Packets
            {
                Format = name.StartsWith("F1_2019") ? 2019 : name.StartsWith("F1_2020") ? 2020 : 2024,
                Speed = (int)(packet.Speed * 3.6f),
                Rpm = (int)packet.Rpm,
                Gear = packet.Gear,
                Flag = 1
            } : null;
            Func<byte[][]> ownPackets =
                name.StartsWith("KartKraft") ? () => new[] { new KartKraftFrame { Speed = packet.Speed, Rpm = packet.Rpm, Gear = (sbyte)packet.Gear }.ToBytes() }
                : name == "ProjectMotorRacing" ? () => new PmrPackets { Speed = packet.Speed, Rpm = packet.Rpm, Gear = packet.Gear }.Frame()
                : name == "Wreckfest2" ? () => new[] { new WreckfestPacket { Speed = packet.Speed, Rpm = (int)packet.Rpm, Gear = packet.Gear }.ToBytes() }
                : (Func<byte[][]>)null;
            using (var game = new StandInGame(name, port))
            {
                Console.WriteLine($"{name} running, sending to 127.0.0.1:{port} for {seconds} s: speed {packet.Speed} m/s, {packet.Rpm} RPM, gear {packet.Gear}");
                DateTime end = DateTime.Now.AddSeconds(seconds);
                while (DateTime.Now < end)
                {
                    if (ownPackets != null)
                    {
                        foreach (byte[] ownPacket in ownPackets())
                        {
                            game.Send(ownPacket);
                        }
                    }
                    else if (f1 == null)
                    {
                        game.Send(packet.ToBytes());
                    }
                    else
                    {
                        foreach (byte[] f1Packet in f1.Frame())
                        {
                            game.Send(f1Packet);
                        }
                        f1.FrameId++;
                        f1.SessionTime += 1f / 60;
                    }
                    packet.ElapsedTime += 1f / 60;
                    packet.LapTime += 1f / 60;
                    Thread.Sleep(1000 / 60);
                }
            }
            Console.WriteLine(name + " exited");
        }
    }
}
