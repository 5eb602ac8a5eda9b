/*
 * Measures the strongest linear acceleration a board reports during a fixed window of about four
 * seconds, optionally weighting each sample toward an expected direction. Start either subscribes
 * to the board's acceleration stream or polls a read once per tick on a worker thread. Both paths
 * feed Track, which keeps the longest weighted sample in DetectedAcceleration. Progress and the
 * final Ended status are posted to the SynchronizationContext captured by the constructor, so
 * property-change listeners are notified on the creating thread. In Subscription mode the stream
 * is requested before the handler is attached and released in a finally block, even when the run
 * fails.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using SolvoMex.Base;

namespace ElraRia
{
    /// <summary>
    /// Subscription attaches to the board's pushed stream events; Reading makes one explicit read
    /// per tick of the measuring loop.
    /// </summary>
    public enum AxisAccelerationDetectorMethod
    {
        Subscription,
        Reading
    }

    public enum AxisAccelerationDetectorStatus
    {
        Progress,
        Ended
    }

    /// This class tries detecting board acceleration in a certain period.
    public class AxisAccelerationDetector : INotifyPropertyChanged
    {

        /// <summary>
        /// Both values are milliseconds: the window length and the longest sleep between progress
        /// updates, which is also the polling interval in Reading mode.
        /// </summary>
        private readonly int measureTime = 4000;
        readonly int tickTime = 64;
        /// <summary>
        /// Captured at construction and used for every Post in Start, so the detector must be
        /// created on a thread that has a context, or those Post calls fail.
        /// </summary>
        readonly SynchronizationContext runContext;


        public AxisAccelerationDetectorMethod Method { get; private set; }
        public BoardItem Board { get; private set; }

        public double Progress { get; private set; }

        /// <summary>
        /// When set, each sample is scaled by its cosine with this vector before comparison, so
        /// only the component pointing the expected way counts.
        /// </summary>
        public Vector3f? ExpectedDirection { get; set; }
        public Vector3f? DetectedAcceleration { get; private set; }

        public AxisAccelerationDetectorStatus Status { get; private set; }


        public AxisAccelerationDetector(BoardItem board, AxisAccelerationDetectorMethod method = AxisAccelerationDetectorMethod.Subscription)
        {
            this.Board = board;
            this.Method = method;
            runContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Callers cannot await this. Completion is signalled only by Status becoming Ended, also
        /// after an exception, which is caught and written to the console.
        /// </summary>
        public async void Start()
        {
            try
            {
                Status = AxisAccelerationDetectorStatus.Progress;
                Progress = 0;
                DetectedAcceleration = null;

                NotifyPropertyChanged("Status");
                NotifyPropertyChanged("Progress");

                try
                {
                    if (Method == AxisAccelerationDetectorMethod.Subscription)
                    {
                        // The stream is requested before the handler is attached, so the board
                        // already has a timeslot for it when events start to arrive.
                        await Board.RequestStreamAsync(BoardStreamType.LinearAcceleration);
                        Board.Peripheral.StreamReceived += OnBoardStream;
                    }

                    await Task.Run(() =>
                    {
                        int startTime = (int)(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                        int endTime = startTime + measureTime;
                        int currentTime = startTime;

                        // Ahora calculamos las aceleraciones
                        while (currentTime < endTime)
                        {
                            // Never sleeps past the end of the window: with 30 ms left and a 64 ms
                            // tick, it sleeps 30.
                            Thread.Sleep(Math.Min(endTime - currentTime, tickTime));

                            if (Method == AxisAccelerationDetectorMethod.Reading)
                            {
                                // Each read ends before the next tick, so reads never overlap.
                                ReadAcceleration().Wait();
                            }

                            currentTime = (int)(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);

                            runContext.Post((object obj) => {
                                // Elapsed fraction of the window, capped at 1 because the last
                                // tick can overshoot the end; for example, 2000 of 4000 ms gives
                                // 0.5.
                                Progress = Math.Min(((double)(currentTime - startTime)) / ((double)(endTime - startTime)), 1);
                                NotifyPropertyChanged("Progress");
                            }, null);
                        }

                        runContext.Post((object obj) => {
                            Status = AxisAccelerationDetectorStatus.Ended;
                            NotifyPropertyChanged("Status");
                        }, null);
                    });
                }
                finally
                {
                    // Detaching the handler and releasing the stream both run on success and on
                    // failure, so the board's request count for the stream is given back.
                    if (Method == AxisAccelerationDetectorMethod.Subscription)
                    {
                        Board.Peripheral.StreamReceived -= OnBoardStream;
                        await Board.ReleaseStreamAsync(BoardStreamType.LinearAcceleration);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception while calibration " + e.Message);
                // A failed pass still ends, with whatever was detected so far.
                if (Status == AxisAccelerationDetectorStatus.Progress)
                {
                    Status = AxisAccelerationDetectorStatus.Ended;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so a failed read only skips that tick's sample and
        /// the loop carries on.
        /// </summary>
        private async Task ReadAcceleration()
        {
            try
            {
                await Board.Peripheral.LinearAccelerationReadAsync();
                Track(Board.Peripheral.LinearAcceleration);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to read acceleration " + e.ToString());
            }
        }

        private void OnBoardStream(object sender, BoardStreamEventArgs e)
        {
            if (e.StreamType == BoardStreamType.LinearAcceleration)
            {

                BoardFloatVectorEventArgs vectorArgs = e as BoardFloatVectorEventArgs;
                Track(vectorArgs.Value);
            }
        }

        /// <summary>
        /// Example: sample (2,0,0) with direction (1,1,0) gives a cosine of about 0.707, so
        /// directed is about (1.41,0,0). A sample pointing away from the direction has a negative
        /// cosine, which is clamped to 0 and yields a zero vector that never wins.
        /// </summary>
        private void Track(Vector3f acceleration)
        {
            Vector3f directed;
                
            if (ExpectedDirection != null)
            {
                Vector3f direction = (Vector3f)ExpectedDirection;

                float cosine = Vector3f.Dot(acceleration.Normalized(), direction.Normalized());
                directed = acceleration * Math.Max(cosine, 0);
            } else
            {
                directed = acceleration;
            }

            // Strict comparison, so on a tie the earlier sample is kept. Start resets this value, so
            // each run keeps only its own strongest sample.
            if (DetectedAcceleration == null || ((Vector3f)DetectedAcceleration).Length < directed.Length)
            {
                DetectedAcceleration = directed;
            }

        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
