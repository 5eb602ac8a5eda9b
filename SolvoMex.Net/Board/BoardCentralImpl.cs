/*
 * Finds boards through a GATT central manager. DiscoverPeripherals builds a Windows device
 * selector from the board service UUID, lets the central manager discover matching peripherals,
 * has each one discover its services, and wraps each in a BoardPeripheralImpl. The new list
 * replaces the stored one only at the end, so Peripherals keeps returning the previous result
 * until a discovery run finishes. TestBluetooth is separate: it enumerates devices offering the
 * battery service, opens each service and writes to the console.
 */
using NLog;
using SolvoMex.Net.Gatt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// Board central manager.
    /// </summary>
    internal sealed class BoardCentralImpl : IBoardCentral
    {
        static private Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts empty, so Peripherals returns an empty list before the first discovery; after
        /// that the field is swapped, not edited.
        /// </summary>
        private List<BoardPeripheralImpl> peripherals = new List<BoardPeripheralImpl>();

        private ICentralManager CentralManager;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="centralManager">Central manager for BLE Gatt.</param>
        public BoardCentralImpl(ICentralManager centralManager)
        {
            this.CentralManager = centralManager;
        }

        /// <inheritdoc />
        public BoardCentralImpl()
        {
            this.CentralManager = SolvoMex.Net.Gatt.GattFactory.MakeCentralManager();
        }

        /// <summary>
        /// Get a list of discovered peripherals (boards).
        /// </summary>
        public IReadOnlyList<IBoardFiberPeripheral> Peripherals
        {
            get
            {
                // Hands out the current list object, so a caller holding it keeps the earlier set
                // after a later discovery swaps the field.
                return peripherals;
            }
        }

        public async Task TestBluetooth()
        {
            try
            {
                var devices = await Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(
                  Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService.GetDeviceSelectorFromUuid(BoardServiceUuids.Battery),
                  new string[] { "System.Devices.ContainerId" });

                foreach (var deviceInfo in devices)
                {
                    var gattService = await Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService.FromIdAsync(deviceInfo.Id);

                    Console.WriteLine("!!!");
                }
            }
            catch (Exception e)
            {
                // Errors are only printed, so the returned task completes normally.
                Console.WriteLine(e.ToString());
                // Communication error
            }
        }

        /// <summary>
        /// Asynchronously find all available boards.
        /// </summary>
        public async Task DiscoverPeripherals()
        {
            logger.Info("Discovering peripherals...");
            var selector = Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService
                .GetDeviceSelectorFromUuid(BoardServiceUuids.Board);

            await CentralManager.DiscoverPeripherals(selector);

            // Collected locally so that an exception part-way through leaves the previous list in
            // place.
            List<BoardPeripheralImpl> peripherals = new List<BoardPeripheralImpl>();
            foreach (var boardPeripheral in CentralManager.Peripherals)
            {
                // Services are discovered before wrapping; a failure here ends the whole run.
                await boardPeripheral.DiscoverServicesAsync();
                peripherals.Add(new BoardPeripheralImpl(boardPeripheral));
            }

            logger.Info("Discovered peripherals: " + peripherals.Count);

            this.peripherals = peripherals;
        }
    }
}
