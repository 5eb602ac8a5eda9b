/*
 * Shows a board's joystick axis motion links for editing. A JoystickSetup built from the board's
 * setup feeds a MotionLinkPanel limited to joystick and gamepad axis enclosures. Every property
 * change on that panel writes its links back into that setup. While the page is shown, the board's
 * DataRequested event assigns the setup to the board; on leaving, the handler is detached and the
 * setup is assigned once more.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using SolvoMex.Net.Board;
using ElraRia.Pages;
using SolvoMex.Base;

namespace ElraRia
{
    /// <summary>
    /// Interaction logic for JoystickSetupView.xaml
    /// </summary>
    public partial class JoystickSetupView : Page, IDisplayedContent
    {
        private readonly BoardItem board;
        private readonly JoystickSetup setup;

        public object MenuItem => null;
        public string NavigationTitle => board.Title;
        public string NavigationDetail => "Joystick Setup";

        public JoystickSetupView(BoardItem board)
        {
            this.board = board;
            // Edits go into this JoystickSetup; the board only gets them when it is assigned back
            // to board.JoystickSetup.
            this.setup = new JoystickSetup(board.JoystickSetup);

            InitializeComponent();

            ReadDescriptor();

            MotionLinkPanel.Board = board;
            MotionLinkPanel.EnclosureProviders = new IEnclosureProvider[] { EnclosureFactory.JoystickAxes, EnclosureFactory.GamepadAxes };
            MotionLinkPanel.PropertyChanged += MotionLink_PropertyChanged;
            MotionLinkPanel.MotionLinks = setup.AxisMotionLinks.ToArray();
        }

        private void Board_DataRequested(BoardItem sender)
        {
            board.JoystickSetup = setup;
        }

        private void ReadDescriptor()
        {
            MotionLinkPanel.Descriptors = new JoystickAxisDescriptorProvider(board).Descriptors();
        }

        /// <summary>
        /// Any panel property change, not just MotionLinks, replaces the setup's links with the
        /// panel's current array.
        /// </summary>
        private void MotionLink_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            setup.AxisMotionLinks = MotionLinkPanel.MotionLinks;
        }

        public void ContentAppeared()
        {
            MotionLinkPanel.ContentAppeared();
            board.DataRequested += Board_DataRequested;
        }

        public void ContentDisappeared()
        {
            MotionLinkPanel.ContentDisappeared();
            board.DataRequested -= Board_DataRequested;

            // This final assignment passes on edits made after the last DataRequested event.
            board.JoystickSetup = setup;
        }
    }
}
