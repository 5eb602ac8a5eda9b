/*
 * Wraps a library stub board in a DispatchProxy that logs the name of every member called through
 * it and then forwards the call to the stub. The proxy also keeps its own list of stream
 * subscribers so a test can raise samples with Emit. It can return a chosen firmware version
 * instead of the stub's, and it can hold back each ReadAsync call by ReadDelay while counting how
 * many reads overlap. StubBoards.PairedAsync builds such a proxy with Make and pairs it into a new
 * BoardItem.
 */
using SolvoMex.Net.Board;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ElraRia.Tests
{
    /// <summary>
    /// A stub board seen through a proxy that records the members called on it, can report
    /// another firmware version, can answer its reads late, and lets a test stream samples of its
    /// own.
    /// </summary>
    public class RecordingBoard : DispatchProxy
    {
        public BoardPeripheralStub Inner;
        public string FirmwareVersion;
        public readonly List<string> Calls = new List<string>();
        public TimeSpan ReadDelay;
        /// <summary>
        /// Reading is the number of delayed reads still running, and MostReading is the highest
        /// value it has reached, so a test can see how many reads overlapped.
        /// </summary>
        public int Reading, MostReading;
        /// <summary>
        /// Subscribers are kept here so that Emit can reach them; the same handlers still go on to
        /// Inner.
        /// </summary>
        private SolvoMex.Base.BoardStreamEventHandler listeners;

        public void Emit(SolvoMex.Base.BoardStreamEventArgs sample) => listeners?.Invoke(this, sample);

        public static IBoardFiberPeripheral Make(string firmwareVersion = null)
        {
            var proxy = Create<IBoardFiberPeripheral, RecordingBoard>();
            // DispatchProxy.Create returns a RecordingBoard typed as the interface, and the cast
            // through object recovers it so its fields can be set before any call reaches Invoke.
            var recording = (RecordingBoard)(object)proxy;
            recording.Inner = new BoardPeripheralStub();
            recording.FirmwareVersion = firmwareVersion;
            return proxy;
        }

        public static RecordingBoard Of(IBoardFiberPeripheral board) => (RecordingBoard)(object)board;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Calls may arrive from concurrent tasks, so both the log and MostReading are changed
            // under this lock.
            lock (Calls)
            {
                Calls.Add(targetMethod.Name);
            }
            // Event accessors do not return early, so after updating listeners the call also falls
            // through to Inner.
            if (targetMethod.Name == "add_StreamReceived")
            {
                listeners += (SolvoMex.Base.BoardStreamEventHandler)args[0];
            }
            if (targetMethod.Name == "remove_StreamReceived")
            {
                listeners -= (SolvoMex.Base.BoardStreamEventHandler)args[0];
            }
            // When FirmwareVersion is null, the stub's own value is returned instead.
            if (targetMethod.Name == "get_FirmwareVersion" && FirmwareVersion != null)
            {
                return FirmwareVersion;
            }
            if (targetMethod.Name.EndsWith("ReadAsync") && ReadDelay > TimeSpan.Zero)
            {
                // The caller receives the Task from ReadLateAsync, which runs the real read only
                // after the delay.
                return ReadLateAsync(targetMethod, args);
            }
            return targetMethod.Invoke(Inner, args);
        }

        private async Task ReadLateAsync(MethodInfo targetMethod, object[] args)
        {
            // For example, if two reads start before either delay ends, Reading reaches 2 and
            // MostReading records 2.
            var reading = Interlocked.Increment(ref Reading);
            lock (Calls)
            {
                MostReading = Math.Max(MostReading, reading);
            }
            await Task.Delay(ReadDelay);
            await (Task)targetMethod.Invoke(Inner, args);
            Interlocked.Decrement(ref Reading);
        }

        /// <summary>
        /// Lists the write member names in the order they were called.
        /// </summary>
        public string[] Written => Calls.Where(x => x.EndsWith("WriteAsync")).ToArray();
    }

    /// <summary>
    /// Gives BoardSuite the library's stub boards.
    /// </summary>
    public class StubBoardProvider : IBoardProvider
    {
        /// <summary>
        /// Each call builds a fresh stub-mode central.
        /// </summary>
        public IBoardCentral GetBoardAdapter() => new BoardFactory { IsStubMode = true }.MakeBoardCentral();
    }

    public static class StubBoards
    {
        public static async Task<BoardItem> PairedAsync(SolvoMex.Base.BoardPosition position = SolvoMex.Base.BoardPosition.LeftGlove, string firmwareVersion = null)
        {
            var board = new BoardItem(position);
            await board.PairBoardPeripheral(RecordingBoard.Make(firmwareVersion));
            return board;
        }
    }
}
