/*
 * Wraps a dongle manager made by DongleFactory in a bindable object. The discovery methods await
 * the manager and then raise PropertyChanged with the matching property name, so bound views read
 * the lists again. The static Flasher field holds a shared instance, but the public constructor
 * allows others, each calling the factory again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SolvoMex.Net.Dongle;

namespace ElraRia {
    public class DongleFlasher : INotifyPropertyChanged {
        public static DongleFlasher Flasher = new DongleFlasher();
        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<IDonglePeripheral> DiscoveredPeripherals {
            get {
                // Returns the manager's collection itself; only DiscoverDonglePeripheralsAsync
                // raises the change notification for it.
                return  manager.Peripherals;
            }
        }

        public IEnumerable<IDongleBootloader> DiscoveredBootloaders {
            get {
                return  manager.Bootloaders;
            }
        }

        private IDongleManager manager;

        public DongleFlasher() {
            manager = DongleFactory.MakeDongleManager();
        }

        public async Task DiscoverDonglePeripheralsAsync() {
            await manager.DiscoverPeripheralsAsync();
            // The string must equal the property name exactly, or bindings will not refresh.
            NotifyPropertyChanged("DiscoveredPeripherals");
        }

        public async Task DiscoverDongleBootloadersAsync() {
            await manager.DiscoverBootloadersAsync();
            NotifyPropertyChanged("DiscoveredBootloaders");
        }

        public bool HasDiscoveredDongleDevices {
            get {
                // Reads the current lists without running discovery; a null list counts as empty.
                if(DiscoveredBootloaders != null && DiscoveredBootloaders.Any()) {
                    return true;
                }
                if(DiscoveredPeripherals != null && DiscoveredPeripherals.Any()) {
                    return true;
                }

                return false;
            }
        }
        
        /// <summary>
        /// The two discoveries run one after the other, and bootloader discovery does not run if
        /// peripheral discovery throws.
        /// </summary>
        public async Task DiscoverDongleDevicesAsync() {
            await DiscoverDonglePeripheralsAsync();
            await DiscoverDongleBootloadersAsync();
        }

        private void NotifyPropertyChanged(string propertyName) {
            // The null check keeps raising the event with no subscribers from throwing.
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
