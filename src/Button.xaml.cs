/*
 * A clickable user control that shows an icon and a caption inside a bordered panel and animates a
 * pressed look. Pressing turns the background white and the text black, and releasing turns them
 * back and raises Click. Leaving the control while it is pressed also restores the normal colours.
 * The restored colour is held in br, which the BGround setter keeps in step with the panel
 * background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Inventory
{
    /// <summary>
    /// Interaction logic for Button.xaml
    /// </summary>
    public partial class Button : UserControl
    {
        public String Text
        {
            get
            {
                return text.Text;
            }
            set
            {
                text.Text = value;
            }
        }

        public ImageSource Icon
        {
            get
            {
                return icon.Source;
            }
            set
            {
                icon.Source = value;
            }
        }

        public event EventHandler Click;

        private Point mouseDownPosition = new Point(0, 0);

        /// <summary>
        /// The resting background is where the press animation starts and the release animation
        /// ends; it stays #26A0DA until BGround is set.
        /// </summary>
        Brush br = (SolidColorBrush)(new BrushConverter().ConvertFrom("#26A0DA"));

        public Brush BGround
        {
            get
            {
                return brd.Background;
            }
            set
            {
                brd.Background = value;
                br = value;
            }
        }

        public double ISize
        {
            get
            {
                return icon.Height;
            }
            set
            {
                icon.Height = value;
            }
        }

        public double FSize
        {
            get
            {
                return text.FontSize;
            }
            set
            {
                text.FontSize = value;
            }
        }

        /// <summary>
        /// This property is write-only and only true has an effect: it rotates the caption 90
        /// degrees and collapses the icon column to zero width, while false leaves the layout as it
        /// is.
        /// </summary>
        public bool IsVerticalText
        {
            set
            {
                if (value)
                {
                    text.LayoutTransform = new RotateTransform() { Angle = 90 };
                    cdImage.Width = new GridLength(0);
                }
            }
        }

        public Button()
        {
            InitializeComponent();
        }

        protected void OnButtonClick(MouseButtonEventArgs e)
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the background, caption and border animations together over one duration. The
        /// border goes from brdTo to brdFrom, the reverse of the background, so on a press the
        /// border fades from white to the resting colour while the fill does the opposite.
        /// </summary>
        private void BeginBrushAnimation(Brush brdFrom, Brush brdTo, Brush txtFrom, Brush txtTo, Duration duration)
        {
            BrushAnimation backgroundAnimation = new BrushAnimation()
            {
                From = brdFrom,
                To = brdTo,
                Duration = duration
            };

            Storyboard.SetTarget(backgroundAnimation, brd);
            Storyboard.SetTargetProperty(backgroundAnimation, new PropertyPath("Background"));

            BrushAnimation textAnimation = new BrushAnimation()
            {
                From = txtFrom,
                To = txtTo,
                Duration = duration
            };
            Storyboard.SetTarget(textAnimation, text);
            Storyboard.SetTargetProperty(textAnimation, new PropertyPath("Foreground"));

            BrushAnimation borderAnimation = new BrushAnimation()
            {
                From = brdTo,
                To = brdFrom,
                Duration = duration
            };
            Storyboard.SetTarget(borderAnimation, brd);
            Storyboard.SetTargetProperty(borderAnimation, new PropertyPath("BorderBrush"));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(backgroundAnimation);
            storyboard.Children.Add(textAnimation);
            storyboard.Children.Add(borderAnimation);
            storyboard.Begin();
        }

        private void BrdPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BeginBrushAnimation(br, Brushes.White, Brushes.White, Brushes.Black,
                new Duration(TimeSpan.FromMilliseconds(250)));
            mouseDownPosition = e.GetPosition(this);
        }

        private void BrdPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BeginBrushAnimation(Brushes.White, br, Brushes.Black, Brushes.White,
                new Duration(TimeSpan.FromMilliseconds(250)));

            // The press position is reset to (0,0) after each release, so Click fires only after a
            // recorded press. A press on the very top or left edge, where Y or X is 0, also gives
            // no click.
            if (mouseDownPosition.Y > 0 && mouseDownPosition.X > 0)
                OnButtonClick(e);
            mouseDownPosition = new Point(0, 0);
        }

        private void BrdMouseLeave(object sender, MouseEventArgs e)
        {
            // A black caption marks the pressed state, so the colours are animated back only when
            // the pointer leaves while the control is pressed.
            if (text.Foreground == Brushes.Black)
            {
                BeginBrushAnimation(Brushes.White, br, Brushes.Black, Brushes.White,
                    new Duration(TimeSpan.FromMilliseconds(250)));
            }
        }
    }
}
