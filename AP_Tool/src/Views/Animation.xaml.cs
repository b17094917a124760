/*
 * Flips the control's image between Image1 and Image2 every 500 ms with a DispatcherTimer, whose
 * ticks run on the dispatcher thread so the image source can be set directly. Both bitmaps must be
 * set before Initiate, which shows Image1 and starts the timer; Start and Stop only resume or
 * pause that timer and do nothing before a successful Initiate.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace AP_Tool.Views
{
    /// <summary>
    /// Interaction logic for Animation.xaml
    /// </summary>
    public partial class Animation : UserControl
    {
        private DispatcherTimer timer;
        /// <summary>
        /// Holds 1 while Image1 is shown and 2 while Image2 is, so each tick switches to the other
        /// bitmap.
        /// </summary>
        private int index = 0x01;

        public BitmapImage Image1
        {
            get;
            set;
        }
        public BitmapImage Image2 
        {
            get; 
            set;
        }

        public Animation()
        {
            this.InitializeComponent();
        }

        public void Initiate()
        {
            if (this.Image1 != null && this.Image2 != null)
            {
                this.image.Source = Image1;
                this.timer = new DispatcherTimer(DispatcherPriority.Normal);
                this.timer.Interval = TimeSpan.FromMilliseconds(500);
                this.timer.Tick += updateImage;
                this.timer.Start();
            }
        }

        public void Start()
        {
            if (this.timer != null)
            {
                this.timer.Start();
            }
        }
        public void Stop()
        {
            if (this.timer != null)
            {
                this.timer.Stop();
            }
        }


        private void updateImage(object sender, EventArgs e)
        {
            if (this.index == 0x01)
            {
                this.image.Source = Image2;
                this.index++;
            }
            else
            {
                this.image.Source = Image1;
                this.index--;
            }

        }

      
    }
}
