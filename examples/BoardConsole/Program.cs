using SolvoMex.Base;
using SolvoMex.Net.Board;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BoardConsole
{
    /// <summary>
    /// The SDK's example: discovers boards (the stub boards with --stub), starts the first, reads
    /// and writes a few registers and commits.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var factory = new BoardFactory { IsStubMode = args.Contains("--stub") };
            IBoardCentral central = factory.MakeBoardCentral();
            await central.DiscoverPeripherals();
            Console.WriteLine($"Discovered {central.Peripherals.Count} boards");

            var board = central.Peripherals.FirstOrDefault();
            if (board == null)
            {
                return 1;
            }
            await board.StartAsync();
            Console.WriteLine($"{board.Name} ({board.Id}): {board.Status}");

            await board.FirmwareVersionReadAsync();
            await board.SerialNumberReadAsync();
            await board.BatteryLevelReadAsync();
            await board.TemperatureReadAsync();
            await board.EmulationModesReadAsync();
            Console.WriteLine($"Firmware {board.FirmwareVersion}, serial {board.SerialNumber}, battery {board.BatteryLevel}%, temperature {board.Temperature:F1}");
            Console.WriteLine($"Emulation modes {board.EmulationModes}");

            var modes = board.EmulationModes;
            modes.Joystick = !modes.Joystick;
            await board.EmulationModesWriteAsync(modes);
            await board.EmulationModesReadAsync();
            Console.WriteLine($"Emulation modes written {board.EmulationModes}");

            await board.CommitBoardAsync();
            await board.StopAsync();
            Console.WriteLine("Committed");
            return 0;
        }
    }
}
