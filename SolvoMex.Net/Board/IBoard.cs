/*
 * Collects the GATT UUIDs used to find and talk to boards. The board service UUID is fixed, and
 * the battery UUIDs come from the WinRT short-ID conversion onto the Bluetooth base UUID. The
 * request, response and data characteristic UUIDs come from a private helper that puts a 16-bit ID
 * into the board's own base layout. Every getter builds a new Guid on each access.
 */
using System;

namespace SolvoMex.Net.Board
{
    internal static class BoardServiceUuids
    {
        /// <summary>
        /// Board service UUID.
        /// </summary>
        public static Guid Board
        {
            get
            {
                return new Guid("0000FF05-3333-ACDA-0000-FF522EE73921");
            }
        }
        
        /// <summary>
        /// Battery service UUID.
        /// </summary>
        public static Guid Battery
        {
            get
            {
                return Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService.ConvertShortIdToUuid(6159);
            }
        }
    }

    internal static class BoardCharacteristicUuids
    {
        private static Guid ConvertShortIdToUuid(ushort shortId)
        {
            var bytes = BitConverter.GetBytes(shortId);
            // The Guid byte constructor reads the first four bytes as a little-endian number, so
            // on a little-endian host 0xF001 gives 0000F001-3333-ACDA-0000-FF522EE73921, the same
            // pattern as the board service UUID.
            return new Guid(new byte[] { bytes[0], bytes[1], 0x00, 0x00, 0x33, 0x33, 0xDA, 0xAC, 0x00, 0x00, 0xFF, 0x52, 0x2E, 0xE7, 0x39, 0x21 });
        }

        /// <summary>
        /// Battery charge level UUID.
        /// </summary>
        public static Guid BatteryLevel
        {
            get
            {
                return Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService.ConvertShortIdToUuid(10777);
            }
        }

        /// <summary>
        /// Write request characteristic UUID.
        /// </summary>
        public static Guid WriteRequest
        {
            get
            {
                return ConvertShortIdToUuid(0xF001);
            }
        }

        /// <summary>
        /// Read response characteristic UUID.
        /// </summary>
        public static Guid ReadResponse
        {
            get
            {
                return ConvertShortIdToUuid(0xF002);
            }
        }

        /// <summary>
        /// Subscribed data characteristic UUID.
        /// </summary>
        public static Guid SubscribedData
        {
            get
            {
                return ConvertShortIdToUuid(0xF003);
            }
        }
    }
}
