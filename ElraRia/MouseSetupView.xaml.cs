using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using SolvoMex.Base;
using SolvoMex.Net.Board;

namespace ElraRia
{
    /// <summary>
    /// Interaction logic for MouseSetupView.xaml
    /// </summary>
    public partial class MouseSetupView : Page, IDisplayedContent
    {
        private readonly BoardItem board;
        private readonly MouseSetup setup;

        public object MenuItem => null;
        public string NavigationTitle => board.Title;
        public string NavigationDetail => "Mouse Setup";

        public MouseSetupView(BoardItem board)
        {
            this.board = board;
            // Works on a copy of the board's mouse setup, written back on leaving or on request.
            this.setup = new MouseSetup(board.MouseSetup);

            InitializeComponent();

            MotionLinkPanel.Descriptors = new MouseAxisDescriptorProvider(board).Descriptors();
            MotionLinkPanel.Board = board;
            MotionLinkPanel.EnclosureProviders = new IEnclosureProvider[] { EnclosureFactory.MouseAxes };
            MotionLinkPanel.PropertyChanged += MotionLink_PropertyChanged;
            MotionLinkPanel.MotionLinks = setup.AxisMotionLinks.ToArray();
        }

        private void Board_DataRequested(BoardItem sender)
        {
            board.MouseSetup = setup;
        }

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
            board.MouseSetup = setup;
        }
    }
}
