// Stand-in for a game that shares its telemetry in named memory, written from what the program
// reads of one: a process under the game's process name and the game's named memory-mapped files.
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;

namespace StandInGames
{
    /// <summary>
    /// A running game that shares its telemetry in named memory. Its process is a StandInGame;
    /// its maps are written from inside the program's process, as Mono shares named maps only
    /// there. The bytes come in the game's own layout.
    /// </summary>
    public sealed class SharedMemoryGame : IDisposable
    {
        private const int MapCapacity = 8192;

        private readonly StandInGame process;
        private readonly Dictionary<string, MemoryMappedFile> maps = new Dictionary<string, MemoryMappedFile>();

        public SharedMemoryGame(string processName)
        {
            process = new StandInGame(processName, 0);
        }

        /// <summary>The game's install folder.</summary>
        public string Folder => process.Folder;

        /// <summary>Writes the bytes at the start of the named map, creating it, large enough, on first use.</summary>
        public void Write(string mapName, byte[] bytes)
        {
            if (!maps.TryGetValue(mapName, out MemoryMappedFile map))
            {
                map = MemoryMappedFile.CreateNew(mapName, Math.Max(MapCapacity, bytes.Length));
                maps[mapName] = map;
            }
            using (MemoryMappedViewAccessor view = map.CreateViewAccessor())
            {
                view.WriteArray(0, bytes, 0, bytes.Length);
            }
        }

        /// <summary>Ends the game's process, as quitting the game does; the maps stay until Dispose.</summary>
        public void Exit()
        {
            process.Exit();
        }

        public void Dispose()
        {
            process.Dispose();
            foreach (MemoryMappedFile map in maps.Values)
            {
                map.Dispose();
            }
        }
    }
}
