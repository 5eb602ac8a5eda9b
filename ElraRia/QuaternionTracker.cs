/*
 * Base class for a timed measurement pass that feeds board orientation quaternions to a subclass.
 * Start runs a fixed 5000 ms pass on a worker thread. Samples come either from the board's
 * quaternion stream (Subscription) or from one peripheral read per 64 ms tick (Reading). Each
 * sample goes through Track, which exposes the current and previous sample and their times to the
 * subclass's Track override. Progress, Status and the Finished override are updated on the
 * SynchronizationContext captured at construction, and subclasses report their result through
 * DetectedValue.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using SolvoMex.Base;

namespace ElraRia
{
    public abstract class QuaternionTracker : IValueTracker, INotifyPropertyChanged
    {
        /// <summary>
        /// Null before the first sample. Start does not reset this, so a second pass begins with
        /// the previous pass's last sample here.
        /// </summary>
        public Quaternionf? PreviousQuaternion { get; private set; }

        public Quaternionf? CurrentQuaternion { get; private set; }

        /// <summary>
        /// Times are in milliseconds: DateTime ticks of 100 ns divided by 10000.
        /// </summary>
        public long PreviousTime { get; private set; }

        public long CurrentTime { get; private set; }

        public QuaternionTrackerMethod Method { get; private set; }

        public BoardItem Board { get; private set; }

        private readonly long measureTime = 5000;

        /// <summary>
        /// Upper bound on each sleep in milliseconds; it is also the polling interval in Reading
        /// mode.
        /// </summary>
        private readonly long tickTime = 64;

        /// <summary>
        /// Captured in the constructor, so the tracker must be created on a thread that has a
        /// context, such as a UI thread. Every Post below relies on it.
        /// </summary>
        private readonly SynchronizationContext runContext;

        public double Progress { get; private set; }

        public ValueTrackerStatus Status { get; private set; }

        public object DetectedValue {get; protected set;}

        public event PropertyChangedEventHandler PropertyChanged;

        public QuaternionTracker(BoardItem board, QuaternionTrackerMethod method = QuaternionTrackerMethod.Subscription)
        {
            Board = board;
            Method = method;

            runContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. They learn that the pass is over
        /// from the Status change to Ended.
        /// </summary>
        public async void Start()
        {
            try
            {
                Status = ValueTrackerStatus.Progress;
                Progress = 0.0;
                NotifyPropertyChanged("Status");
                NotifyPropertyChanged("Progress");
            
                try
                {
                    if (Method == QuaternionTrackerMethod.Subscription)
                    {
                        await Board.RequestStreamAsync(BoardStreamType.Quaternion);
                        Board.Peripheral.StreamReceived += OnBoardStream;
                    }

                    await Task.Run(() => {
                        long startTime = DateTime.Now.Ticks / 10000;
                        long endTime = startTime + measureTime;
                        long currentTime = startTime;

                        while (currentTime < endTime)
                        {
                            // Sleeps at most tickTime and less near the end: with 30 ms left it
                            // sleeps 30.
                            Thread.Sleep((int)Math.Min(endTime - currentTime, tickTime));

                            if (Method == QuaternionTrackerMethod.Reading)
                            {
                                // Each read ends before the next tick, so reads never overlap and
                                // none completes after the loop has ended.
                                ReadQuaternion().Wait();
                            }

                            currentTime = DateTime.Now.Ticks / 10000;
                            // The callback reads the shared currentTime variable when it runs, not
                            // when it was posted, so it shows the newest time. Min caps the ratio
                            // at 1 once that time passes endTime. For example, 2500 ms into 5000
                            // gives 0.5.
                            runContext.Post(new SendOrPostCallback( (obj) =>
                            {
                                double current = (double)(currentTime - startTime);
                                double total = endTime - startTime;
                                Progress = Math.Min(current / total, 1.0);
                                NotifyPropertyChanged("Progress");
                            }), null);
                        }

                        runContext.Post(new SendOrPostCallback((obj) =>
                        {
                            Status = ValueTrackerStatus.Ended;
                            Finished();
                            NotifyPropertyChanged("Status");
                        }), null);
                    });
                }
                finally
                {
                    // Runs on success or failure. The handler is removed before the stream is
                    // released, so no sample arrives during release.
                    if (Method == QuaternionTrackerMethod.Subscription)
                    {
                        Board.Peripheral.StreamReceived -= OnBoardStream;
                        await Board.ReleaseStreamAsync(BoardStreamType.Quaternion);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception while calibration " + e.Message);
                // A failed pass still ends, with whatever was tracked so far.
                if (Status == ValueTrackerStatus.Progress)
                {
                    Status = ValueTrackerStatus.Ended;
                    Finished();
                    NotifyPropertyChanged("Status");
                }
            }
        }

        private async Task ReadQuaternion()
        {
            try
            {
                await Board.Peripheral.TaredQuaternionReadAsync();
                Track(Board.Peripheral.TaredQuaternion);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to read quaternion " + e.ToString());
            }
        }

        private void OnBoardStream(object sender, BoardStreamEventArgs e)
        {
            if (e.StreamType == BoardStreamType.Quaternion)
            {
                var quaternionArgs = e as BoardQuaternionEventArgs;
                Track(quaternionArgs.Value);
            }
        }

        /// <summary>
        /// The new sample is made current, the override compares it with the previous one, and then
        /// it moves into the previous slot. On the very first call, PreviousQuaternion is null and
        /// PreviousTime is 0.
        /// </summary>
        private void Track(Quaternionf quaternion)
        {
            long currentTime = DateTime.Now.Ticks / 10000;
            CurrentTime = currentTime;
            CurrentQuaternion = quaternion;
            Track();
            PreviousTime = currentTime;
            PreviousQuaternion = quaternion;
        }
        
        protected virtual void Track()
        {

        }

        /// <summary>
        /// Called on the captured context once the pass ends, including after a failure.
        /// </summary>
        protected virtual void Finished()
        {

        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
