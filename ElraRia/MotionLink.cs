/*
 * Describes the three axes a board can be linked to and detects which one a user is moving. Each
 * provider class turns an axis index from 0 to 2 into a descriptor with a display title, a
 * direction vector and a demo video Uri. The joystick and mouse providers also add an axis mode,
 * and several providers read the board's UserInfo.Orientation each time a descriptor is built.
 * MotionLinkDetector takes such descriptors and sums how far each projected value moves between
 * successive quaternion samples. When tracking finishes, it reports the index of the axis that
 * moved most.
 */
using System;
using SolvoMex.Base;

namespace ElraRia {
    /// <summary>
    /// Builds up/down, left/right and forward/backward acceleration descriptors; unlike the other
    /// providers, none of its values depend on the board's orientation.
    /// </summary>
    internal sealed class AccelerationDescriptorProvider {
        readonly BoardItem board;

        public AccelerationDescriptorProvider(BoardItem board) {
            this.board = board;
        }

        /// <summary>
        /// Indexes 0, 1 and 2 are the only valid axes here and in every provider below; any other
        /// index throws ArgumentOutOfRangeException, which Descriptor passes on.
        /// </summary>
        string AxisTitle(int axisIndex) {
            switch(axisIndex) {
                case 0:
                    return "Up/Down";
                case 1:
                    return "Left/Right";
                case 2:
                    return "Forward/Backward";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Up/Down maps to the Y unit vector, Left/Right to X and Forward/Backward to Z, in the
        /// same index order as AxisTitle.
        /// </summary>
        Vector3f RealAxis(int axisIndex) {
            switch(axisIndex) {
                case 0:
                    return new Vector3f(0.0f, 1.0f, 0.0f);
                case 1:
                    return new Vector3f(1.0f, 0.0f, 0.0f);
                case 2:
                    return new Vector3f(0.0f, 0.0f, 1.0f);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Uses the same three video files whatever the board orientation.
        /// </summary>
        Uri MediaUri(int axisIndex) {
            switch(axisIndex) {
                case 0:
                    return Video.FileUri("horizontalPitch.mp4");
                case 1:
                    return Video.FileUri("horizontalYaw.mp4");
                case 2:
                    return Video.FileUri("Roll.mp4");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A bad index throws from the first helper, so no descriptor is returned.
        /// </summary>
        public AccelerationDescriptor Descriptor(int axisIndex) {
            return new AccelerationDescriptor {
                Title = AxisTitle(axisIndex),
                RealAxis = RealAxis(axisIndex),
                MediaUri = MediaUri(axisIndex)
            };
        }
    
        /// <summary>
        /// Builds a new array in index order, so each array position equals the axis index given to
        /// Descriptor.
        /// </summary>
        public AccelerationDescriptor[] Descriptors() {
            return new [] {
                Descriptor(0),
                Descriptor(1),
                Descriptor(2)
            };
        }
    }

    /// <summary>
    /// Builds pitch, yaw and roll descriptors for input axes, reading board.UserInfo.Orientation at
    /// call time, so each descriptor reflects the orientation when it was built.
    /// </summary>
    internal sealed class InputAxisDescriptorProvider {
        readonly BoardItem board;

        public InputAxisDescriptorProvider(BoardItem board) {
            this.board = board;
        }

        string AxisTitle(int axisIndex) {
            switch(axisIndex) {
                case 0:
                    return "Pitch";
                case 1:
                    return "Yaw";
                case 2:
                    return "Roll";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Both orientation branches return the same vectors (pitch +X, yaw -Y, roll -Z); an
        /// orientation other than Horizontal or Vertical throws.
        /// </summary>
        Vector3f RealAxis(int axisIndex) {
            switch(board.UserInfo.Orientation) {
                case BoardOrientation.Horizontal:
                    switch(axisIndex) {
                        case 0:
                            return new Vector3f(1.0f, 0.0f, 0.0f);
                        case 1:
                            return new Vector3f(0.0f, -1.0f, 0.0f);
                        case 2:
                            return new Vector3f(0.0f, 0.0f, -1.0f);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case BoardOrientation.Vertical:
                    switch(axisIndex) {
                        case 0:
                            return new Vector3f(1.0f, 0.0f, 0.0f);
                        case 1:
                            return new Vector3f(0.0f, -1.0f, 0.0f);
                        case 2:
                            return new Vector3f(0.0f, 0.0f, -1.0f);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Orientation chooses between the horizontal and vertical pitch and yaw videos; roll uses
        /// the same file in both.
        /// </summary>
        Uri MediaUri(int axisIndex) {
            switch(board.UserInfo.Orientation) {
                case BoardOrientation.Horizontal:
                    switch(axisIndex) {
                        case 0:
                            return Video.FileUri("horizontalPitch.mp4");
                        case 1:
                            return Video.FileUri("horizontalYaw.mp4");
                        case 2:
                            return Video.FileUri("Roll.mp4");
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case BoardOrientation.Vertical:
                    switch(axisIndex) {
                        case 0:
                            return Video.FileUri("verticalPitch.mp4");
                        case 1:
                            return Video.FileUri("verticalYaw.mp4");
                        case 2:
                            return Video.FileUri("Roll.mp4");
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Needs board.UserInfo to be set, since RealAxis and MediaUri both read its orientation.
        /// </summary>
        public InputAxisDescriptor Descriptor(int axisIndex) {
            return new InputAxisDescriptor {
                Title = AxisTitle(axisIndex),
                RealAxis = RealAxis(axisIndex),
                MediaUri = MediaUri(axisIndex)
            };
        }
    
        public InputAxisDescriptor[] Descriptors() {
            return new [] {
                Descriptor(0),
                Descriptor(1),
                Descriptor(2)
            };
        }
    }

    /// <summary>
    /// Uses the same titles, directions and videos as InputAxisDescriptorProvider, but yields
    /// MotionLinkDescriptor values, which MotionLinkDetector consumes.
    /// </summary>
    class JoystickAxisDescriptorProvider {
        readonly BoardItem board;

        public JoystickAxisDescriptorProvider(BoardItem board) {
            this.board = board;
        }

        string AxisTitle(int axisIndex) {
            switch(axisIndex) {
                case 0:
                    return "Pitch";
                case 1:
                    return "Yaw";
                case 2:
                    return "Roll";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        Vector3f RealAxis(int axisIndex) {
            switch(board.UserInfo.Orientation) {
                case BoardOrientation.Horizontal:
                    switch(axisIndex) {
                        case 0:
                            return new Vector3f(1.0f, 0.0f, 0.0f);
                        case 1:
                            return new Vector3f(0.0f, -1.0f, 0.0f);
                        case 2:
                            return new Vector3f(0.0f, 0.0f, -1.0f);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case BoardOrientation.Vertical:
                    switch(axisIndex) {
                        case 0:
                            return new Vector3f(1.0f, 0.0f, 0.0f);
                        case 1:
                            return new Vector3f(0.0f, -1.0f, 0.0f);
                        case 2:
                            return new Vector3f(0.0f, 0.0f, -1.0f);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        Uri MediaUri(int axisIndex) {
            switch(board.UserInfo.Orientation) {
                case BoardOrientation.Horizontal:
                    switch(axisIndex) {
                        case 0:
                            return Video.FileUri("horizontalPitch.mp4");
                        case 1:
                            return Video.FileUri("horizontalYaw.mp4");
                        case 2:
                            return Video.FileUri("Roll.mp4");
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case BoardOrientation.Vertical:
                    switch(axisIndex) {
                        case 0:
                            return Video.FileUri("verticalPitch.mp4");
                        case 1:
                            return Video.FileUri("verticalYaw.mp4");
                        case 2:
                            return Video.FileUri("Roll.mp4");
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Mode is Quaternion for every axis, unlike the mouse provider, which picks a mode per
        /// index.
        /// </summary>
        public MotionLinkDescriptor Descriptor(int axisIndex) {
            return new MotionLinkDescriptor {
                Title = AxisTitle(axisIndex),
                Mode = AxisMode.Quaternion,
                RealAxis = RealAxis(axisIndex),
                MediaUri = MediaUri(axisIndex)
            };
        }
    
        public MotionLinkDescriptor[] Descriptors() {
            return new [] {
                Descriptor(0),
                Descriptor(1),
                Descriptor(2)
            };
        }
    }
    
    /// <summary>
    /// Builds mouse-axis descriptors whose directions and modes are fixed per index; only the
    /// videos depend on the board's orientation.
    /// </summary>
    class MouseAxisDescriptorProvider {
        readonly BoardItem board;

        public MouseAxisDescriptorProvider(BoardItem board) {
            this.board = board;
        }

        string AxisTitle(int axisIndex) {
            switch(axisIndex) {
                case 0:
                    return "Pitch";
                case 1:
                    return "Yaw";
                case 2:
                    return "Roll";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Pitch and yaw share the Y axis with opposite signs and roll uses +Z; these differ from
        /// the vectors of the other rotation providers.
        /// </summary>
        Vector3f RealAxis(int axisIndex) {
            switch(axisIndex) {
                case 0:
                    return new Vector3f(0.0f, 1.0f, 0.0f);
                case 1:
                    return new Vector3f(0.0f, -1.0f, 0.0f);
                case 2:
                    return new Vector3f(0.0f, 0.0f, 1.0f);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Pitch gets Euler, yaw Twist and roll Quaternion; Descriptor pairs each mode with the
        /// direction of the same index.
        /// </summary>
        AxisMode Mode(int axisIndex) {
            switch(axisIndex) {
                case 0:
                    return AxisMode.Euler;
                case 1:
                    return AxisMode.Twist;
                case 2:
                    return AxisMode.Quaternion;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        Uri MediaUri(int axisIndex) {
            switch(board.UserInfo.Orientation) {
                case BoardOrientation.Horizontal:
                    switch(axisIndex) {
                        case 0:
                            return Video.FileUri("horizontalPitch.mp4");
                        case 1:
                            return Video.FileUri("horizontalYaw.mp4");
                        case 2:
                            return Video.FileUri("Roll.mp4");
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case BoardOrientation.Vertical:
                    switch(axisIndex) {
                        case 0:
                            return Video.FileUri("verticalPitch.mp4");
                        case 1:
                            return Video.FileUri("verticalYaw.mp4");
                        case 2:
                            return Video.FileUri("Roll.mp4");
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public MotionLinkDescriptor Descriptor(int axisIndex) {
            return new MotionLinkDescriptor {
                Title = AxisTitle(axisIndex),
                Mode = Mode(axisIndex),
                RealAxis = RealAxis(axisIndex),
                MediaUri = MediaUri(axisIndex)
            };
        }
    
        public MotionLinkDescriptor[] Descriptors() {
            return new [] {
                Descriptor(0),
                Descriptor(1),
                Descriptor(2)
            };
        }
    }

    /// <summary>
    /// Picks the descriptor the user is moving along by accumulating, over the tracking run, how
    /// much each descriptor's projected value changes between consecutive quaternion samples.
    /// </summary>
    public class MotionLinkDetector : QuaternionTracker {
        /// <summary>
        /// Holds one running total per descriptor, in the same order as Descriptors; totals start
        /// at zero and only grow, since each added step is an absolute value.
        /// </summary>
        private float[] influenceAccumulator;
        /// <summary>
        /// Steps this large or larger are left out of the totals: a move from 0.1 to 0.7 (0.6) is
        /// dropped, while 0.1 to 0.4 adds 0.3.
        /// </summary>
        private const float bogusInfluenceStep = 0.5f;

        public readonly MotionLinkDescriptor[] Descriptors;

        /// <summary>
        /// Sizes the accumulator once from the given array, so an empty descriptor array yields a
        /// detector that never reports an axis.
        /// </summary>
        public MotionLinkDetector(BoardItem board, MotionLinkDescriptor[] descriptors, QuaternionTrackerMethod method = QuaternionTrackerMethod.Subscription) : base(board, method) {
            this.Descriptors = descriptors;
            influenceAccumulator = new float[descriptors.Length];
        }

        protected override void Track() {
            // A difference needs both samples, so this call adds nothing when either one is
            // missing.
            if(CurrentQuaternion != null && PreviousQuaternion != null) {
                Quaternionf current = CurrentQuaternion.Value;
                Quaternionf previous = PreviousQuaternion.Value;

                int i = 0;
                foreach(var descriptor in Descriptors) {
                    float previousValue = descriptor.ProjectValue(previous);
                    float currentValue = descriptor.ProjectValue(current);

                    // Taking the absolute value makes motion back and forth along an axis add up
                    // instead of cancelling out.
                    float value = Math.Abs(currentValue - previousValue);
                    if(value < bogusInfluenceStep) {
                        influenceAccumulator[i] += value;
                    }

                    i++;
                }
            }
        }

        protected override void Finished() {
            // Starts at NotFoundIndex with a best total of 0, so only a strictly positive total
            // can be chosen.
            int detectedIndex = Arithmetic.NotFoundIndex;
            
            float greatestInfluence = 0.0f;
            int i = 0;
            foreach(var influence in influenceAccumulator) {
                // The strict comparison keeps the earlier index on ties: totals [0.3, 1.2, 1.2]
                // give index 1, and [0, 0, 0] leave nothing found.
                if(influence > greatestInfluence) {
                    greatestInfluence = influence;
                    detectedIndex = i;
                }
                i++;
            }
            
            // When no axis collected any motion, DetectedValue is left as it was rather than set.
            if(detectedIndex != Arithmetic.NotFoundIndex) {
                DetectedValue = detectedIndex;
            }
        }
    }
}
