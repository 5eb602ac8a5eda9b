/*
 * Chooses between a simulated and a real board central: MakeBoardCentral returns a new
 * BoardCentralStub when IsStubMode is set, otherwise a new BoardCentralImpl. The stub's
 * Peripherals stays null until DiscoverPeripherals completes, after which it holds two
 * BoardPeripheralStub instances.
 */
using SolvoMex.Base;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolvoMex.Net.Board
{
    public class BoardFactory
    {
        /// <summary>
        /// Read on each MakeBoardCentral call, so changing it affects only centrals made
        /// afterwards.
        /// </summary>
        public bool IsStubMode = false;

        public IBoardCentral MakeBoardCentral()
        {
            if (IsStubMode)
            {
                return new BoardCentralStub();
            }
            else
            {
                return new BoardCentralImpl();
            }
        }
    }

    internal class BoardCentralStub : IBoardCentral
    {
        List<IBoardFiberPeripheral> peripherals;

        public IReadOnlyList<IBoardFiberPeripheral> Peripherals
        {
            get
            {
                return peripherals;
            }
        }

        public Task DiscoverPeripherals()
        {
            return Task.Run(() =>
            {
                peripherals = new List<IBoardFiberPeripheral>
                {
                    new BoardPeripheralStub(),
                    new BoardPeripheralStub()
                };
            });
        }
    }
}
