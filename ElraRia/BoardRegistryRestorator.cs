/*
 * Saves which peripheral is paired with each board in the current user's registry and pairs them
 * again later. SaveSession writes one subkey per board position under SOFTWARE\keyName, holding
 * the peripheral id or removing it when there is none. RestoreSession does nothing unless that
 * suite key exists. Otherwise it first runs peripheral discovery, then pairs each board with the
 * discovered peripheral whose Id equals the stored one. HasSavedSession only tests whether the
 * suite key exists, so a key holding no ids still counts.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using NLog;
using SolvoMex.Base;

namespace ElraRia {
    public class BoardRegistryRestorator {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private BoardSuite suite;
        private string keyName;

        public BoardRegistryRestorator(BoardSuite suite, string keyName = "ElraRia") {
            this.suite = suite;
            this.keyName = keyName;
        }

        public void SaveSession() {
            // CreateSubKey opens an existing key instead of failing, so saving repeatedly reuses
            // the same keys.
            RegistryKey software = Registry.CurrentUser.CreateSubKey("SOFTWARE");
            var suiteKey = software.CreateSubKey(keyName);
            foreach(var board in suite.Boards) {
                var boardKey = suiteKey.CreateSubKey(board.Position.ToString());
                if(board.Peripheral?.Id != null) {
                    boardKey.SetValue("BoardPeripheral", board.Peripheral.Id);
                } else {
                    // Passing false lets a board with no peripheral clear an earlier pairing
                    // without throwing when nothing was stored; subkeys of positions not in
                    // suite.Boards are left untouched.
                    boardKey.DeleteValue("BoardPeripheral", false);
                }

                boardKey.Close();
            }

            suiteKey.Close();
            software.Close();
        }

        public async Task RestoreSession() {
            using RegistryKey software = Registry.CurrentUser.CreateSubKey("SOFTWARE");
            using RegistryKey suiteKey = software.OpenSubKey(keyName);
            if(suiteKey != null) {
                // Discovery must finish before matching, because the loop below compares stored
                // ids only against DiscoveredBoardPeripherals.
                await suite.DiscoverBoardPeripherals();
                foreach(var board in suite.Boards) {
                    using RegistryKey boardKey = suiteKey.OpenSubKey(board.Position.ToString());
                    if(boardKey != null) {
                        // The pattern match skips a missing value or one that is not a string;
                        // only the first peripheral with an equal Id is paired.
                        if(boardKey.GetValue("BoardPeripheral") is string peripheralId) {
                            foreach(var peripheral in suite.DiscoveredBoardPeripherals) {
                                if(peripheral.Id == peripheralId) {
                                    await board.PairBoardPeripheral(peripheral);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool HasSavedSession {
            get {
                using RegistryKey software = Registry.CurrentUser.CreateSubKey("SOFTWARE");
                using RegistryKey suiteKey = software.OpenSubKey(keyName);
                return (suiteKey != null);
            }
        }
    }
}
