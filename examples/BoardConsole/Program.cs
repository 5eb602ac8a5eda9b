using SolvoMex.Base;
using SolvoMex.Net.Board;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BoardConsole
{
    /// <summary>
    /// The SDK's example: discovers boards (the stub boards with --stub), starts the first, waits
    /// until it is connected, reads and writes a few registers and commits.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // A board posts its timed battery and temperature reads to the context it is made
            // on; a console has none of its own.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var factory = new BoardFactory { IsStubMode = args.Contains("--stub") };
            IBoardCentral central = factory.MakeBoardCentral();
            await central.DiscoverPeripherals();
            Console.WriteLine($"Discovered {central.Peripherals.Count} boards");

            var board = central.Peripherals.FirstOrDefault();
            if (board == null)
            {
                return 1;
            }
            // A board is connected once its status says so, which may come after StartAsync.
            var connected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            board.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(board.Status) && board.Status == BoardStatus.Connected)
                {
                    connected.TrySetResult(true);
                }
            };
            await board.StartAsync();
            if (board.Status != BoardStatus.Connected && await Task.WhenAny(connected.Task, Task.Delay(TimeSpan.FromSeconds(30))) != connected.Task)
            {
                Console.WriteLine($"{board.Name} ({board.Id}) did not connect: {board.Status}");
                await board.StopAsync();
                return 2;
            }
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
