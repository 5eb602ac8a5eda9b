using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using NLog;
using SolvoMex.Base;
using SolvoMex.Net.Board;

namespace ElraRia
{
    /// <summary>
    /// Emulation of the working boards taken together.
    /// </summary>
    public enum BoardEmulationState
    {
        Stopped,
        Partially,
        Running
    }

    /// <summary>
    /// All boards of the suite, one per position, and what is done to the working ones together.
    /// </summary>
    public class BoardSuite : INotifyPropertyChanged
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static BoardSuite Suite { get; } = new BoardSuite();

        private IBoardCentral central;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One board per position, in BoardPosition order; profiles match boards by this index.
        /// </summary>
        public IReadOnlyList<BoardItem> Boards { get; }

        public RemoteProducts RemoteProducts { get; } = new RemoteProducts();

        /// <summary>
        /// Name of the key (System.Windows.Input.Key) that switches emulation on and off.
        /// </summary>
        public string EmulationEnablingKeyname => "F12";

        public BoardSuite()
        {
            Boards = Enum.GetValues(typeof(BoardPosition)).Cast<BoardPosition>().Select(x => new BoardItem(x)).ToArray();
            foreach (var board in Boards)
            {
                board.PropertyChanged += Board_PropertyChanged;
            }
        }

        private void Board_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BoardItem.Status) || e.PropertyName == nameof(IBoardFiberPeripheral.EmulationState))
            {
                NotifyPropertyChanged(nameof(EmulationState));
            }
        }

        public IReadOnlyList<IBoardFiberPeripheral> DiscoveredBoardPeripherals =>
            central?.Peripherals ?? new IBoardFiberPeripheral[0];

        public async Task DiscoverBoardPeripherals()
        {
            if (central == null)
            {
                central = Package.BoardProvider.GetBoardAdapter();
            }
            await central.DiscoverPeripherals();
        }

        /// <summary>
        /// Restores the saved pairing, or else pairs the discovered boards with the positions in
        /// order. Called without awaiting, so errors are logged here.
        /// </summary>
        public async Task StartScan()
        {
            try
            {
                var restorator = new BoardRegistryRestorator(this);
                if (restorator.HasSavedSession)
                {
                    await restorator.RestoreSession();
                }
                else
                {
                    await PairDiscoveredBoardPeripherals();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unable to scan boards: " + ex.TraceMessage());
            }
        }

        /// <summary>
        /// Discovers boards and pairs the n-th discovered board with the n-th position.
        /// </summary>
        public async Task PairDiscoveredBoardPeripherals()
        {
            await DiscoverBoardPeripherals();
            var peripherals = DiscoveredBoardPeripherals;
            for (int i = 0; i < Math.Min(peripherals.Count, Boards.Count); i++)
            {
                await Boards[i].PairBoardPeripheral(peripherals[i]);
            }
        }

        /// <summary>
        /// Saves the pairing once a board is paired, so that the next start restores it.
        /// </summary>
        public void OnDeactivated()
        {
            try
            {
                if (Boards.Any(x => x.Peripheral != null))
                {
                    new BoardRegistryRestorator(this).SaveSession();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unable to save the session: " + ex.Message);
            }
        }

        private IEnumerable<BoardItem> WorkingBoards => Boards.Where(x => x.Status is BoardItemStatus.Working).ToArray();

        public bool HasWorkingBoards => WorkingBoards.Any();

        public async Task SendPropertiesAsync()
        {
            foreach (var board in WorkingBoards)
            {
                await board.SendPropertiesAsync();
            }
        }

        public async Task TareAsync()
        {
            foreach (var board in WorkingBoards)
            {
                await board.TareAsync();
            }
        }

        public async Task ResetImuFilterAsync()
        {
            foreach (var board in WorkingBoards)
            {
                await board.Peripheral.ResetFilterAsync();
            }
        }

        public async Task CalibrateGyroAsync()
        {
            foreach (var board in WorkingBoards)
            {
                await board.Peripheral.CalibrateGyroAsync();
            }
        }

        public async Task CommitChangesAsync()
        {
            foreach (var board in WorkingBoards)
            {
                await board.Peripheral.CommitBoardAsync();
            }
        }

        public async Task EmulationStateWriteAsync(bool value)
        {
            foreach (var board in WorkingBoards)
            {
                await board.Peripheral.EmulationStateWriteAsync(value);
            }
        }

        /// <summary>
        /// Running when every working board emulates, Stopped when none does.
        /// </summary>
        public BoardEmulationState EmulationState
        {
            get
            {
                var states = WorkingBoards.Select(x => x.Peripheral.EmulationState).ToArray();
                if (states.Length > 0 && states.All(x => x))
                {
                    return BoardEmulationState.Running;
                }
                return states.Any(x => x) ? BoardEmulationState.Partially : BoardEmulationState.Stopped;
            }
        }

        /// <summary>
        /// Reads the products feed from the address in the application's settings.
        /// </summary>
        public async Task UpdateRemoteProductsAsync()
        {
            var address = ConfigurationManager.AppSettings["ProductsAddress"];
            await RemoteProducts.UpdateAsync(new Uri(address));
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A product offered for download.
    /// </summary>
    public class RemoteProduct
    {
        public string Version { get; set; }
        public string Link { get; set; }
    }

    /// <summary>
    /// The newest suite and firmware, from a feed such as
    /// &lt;Products&gt;&lt;Product Name="Suite" Version="1.2.0" Link="https://..."/&gt;&lt;/Products&gt;.
    /// </summary>
    public class RemoteProducts : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public RemoteProduct Suite { get; private set; }

        public RemoteProduct Firmware { get; private set; }

        public async Task UpdateAsync(Uri address)
        {
            string feed;
            using (var client = new HttpClient())
            {
                feed = await client.GetStringAsync(address);
            }

            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(feed);
            foreach (XmlElement product in doc.SelectNodes("/Products/Product"))
            {
                var entry = new RemoteProduct { Version = product.GetAttribute("Version"), Link = product.GetAttribute("Link") };
                switch (product.GetAttribute("Name"))
                {
                    case nameof(Suite):
                        Suite = entry;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Suite)));
                        break;
                    case nameof(Firmware):
                        Firmware = entry;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Firmware)));
                        break;
                }
            }
        }
    }
}
