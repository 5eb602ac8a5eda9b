/*
 * Records the lowest and highest value that each channel of the board's float-sequence stream
 * reaches during a fixed measurement window. Start requests the stream and subscribes, then a
 * worker thread waits out the window (8000 ms by default) while posting Progress to the
 * SynchronizationContext captured at construction. Each incoming array goes through Track, which
 * folds it into per-index minimum and maximum arrays. At the end Status becomes Detected if any
 * sample arrived and Iddle otherwise, and the stream is released.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using SolvoMex.Base;

namespace ElraRia
{
    public class SensorValueDetector : INotifyPropertyChanged
    {
        public BoardItem Board { get; private set; }

        /// <summary>
        /// Window length in milliseconds, set per instance.
        /// </summary>
        private long measureTime;

        private readonly long tickTime = 64;

        private readonly SynchronizationContext runContext;

        public double Progress { get; private set; }

        /// <summary>
        /// Null until the first sample of a pass. Element i holds the lowest value seen on channel
        /// i, and DetectedMaxValue holds the highest.
        /// </summary>
        public float[] DetectedMinValue { get; private set; }

        public float[] DetectedMaxValue { get; private set; }

        public SensorValueDetectorStatus Status { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public SensorValueDetector(BoardItem board, long measureTime = 8000)
        {
            Board = board;
            this.measureTime = measureTime;
            
            // Captured here, so the detector must be created on a thread that has a context.
            // Progress and status updates are posted to it.
            runContext = SynchronizationContext.Current;
        }

        public async void Start()
        {
            try
            {
                Status = SensorValueDetectorStatus.Detection;
                Progress = 0.0;
                // Cleared so that each pass measures from scratch instead of extending the
                // previous range.
                DetectedMinValue = null;
                DetectedMaxValue = null;
                NotifyPropertyChanged("Status");
                NotifyPropertyChanged("Progress");

                try
                {
                    await Board.RequestStreamAsync(BoardStreamType.FloatSequence);
                    Board.Peripheral.StreamReceived += OnBoardStream;

                    await Task.Run(() => {
                        long startTime = DateTime.Now.Ticks / 10000;
                        long endTime = startTime + measureTime;
                        long currentTime = startTime;

                        while (currentTime < endTime)
                        {
                            Thread.Sleep((int)Math.Min(endTime - currentTime, tickTime));

                            currentTime = DateTime.Now.Ticks / 10000;
                            // Reads currentTime when the callback runs and caps the ratio at 1.
                            // For example, 4000 ms into an 8000 ms window gives 0.5.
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
                            // Track sets both arrays together, so non-null means at least one
                            // sample arrived during the pass.
                            if (DetectedMinValue != null && DetectedMaxValue != null)
                            {
                                Status = SensorValueDetectorStatus.Detected;
                            }
                            else
                            {
                                Status = SensorValueDetectorStatus.Iddle;
                            }

                            NotifyPropertyChanged("Status");
                        }), null);
                    });
                }
                finally
                {
                    // Runs whether the wait succeeded or failed. The handler is removed before the
                    // stream is released.
                    Board.Peripheral.StreamReceived -= OnBoardStream;
                    await Board.ReleaseStreamAsync(BoardStreamType.FloatSequence);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception while calibration " + e.Message);
                // A failed pass still ends, as Iddle unless a result was already reported.
                if (Status == SensorValueDetectorStatus.Detection)
                {
                    Status = SensorValueDetectorStatus.Iddle;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        private void OnBoardStream(object sender, BoardStreamEventArgs e)
        {
            if (e.StreamType == BoardStreamType.FloatSequence)
            {
                var sequenceArgs = e as BoardFloatSequenceEventArgs;
                Track((float[])sequenceArgs.Value);
            }
        }

        /// <summary>
        /// The first sample is cloned twice, so the two arrays are independent of each other and of
        /// the event's array. A later sample is folded in only when its length matches the stored
        /// maximum array; otherwise it is ignored. Example: [1, 5] followed by [3, 2] gives min [1,
        /// 2] and max [3, 5].
        /// </summary>
        private void Track(float[] sensorsState)
        {
            float[] detectedMinValue = DetectedMinValue;
            float[] detectedMaxValue = DetectedMaxValue;
            if (detectedMinValue == null && detectedMaxValue == null)
            {
                detectedMinValue = sensorsState.Clone() as float[];
                detectedMaxValue = sensorsState.Clone() as float[];
            }
            else if (sensorsState.Length == detectedMaxValue.Length && sensorsState.Length == detectedMaxValue.Length)
            {
                for (int i = 0; i < sensorsState.Length; i++)
                {
                    float min = Math.Min(sensorsState[i], detectedMinValue[i]);
                    float max = Math.Max(sensorsState[i], detectedMaxValue[i]);
                    detectedMinValue[i] = min;
                    detectedMaxValue[i] = max;
                }
            }
            // After the first sample the arrays are changed in place, so these assignments keep
            // the same references and raise no PropertyChanged. Readers see the final values when
            // Status changes to Detected.
            DetectedMinValue = detectedMinValue;
            DetectedMaxValue = detectedMaxValue;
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
