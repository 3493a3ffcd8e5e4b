/*
 * Code-behind for the program guide workspace, exported through MEF as an IWorkspace. On its first
 * Loaded it starts a timer that rebinds the day list at the next 4:00 and a one-minute timer that
 * moves the now line, then sets a guide view model as DataContext. Hours before 4:00 count as 24
 * to 27 of the previous day, as in the converter that places programs. It also handles program
 * selection, wheel scrolling, channel widths and a small dialog for the per-hour height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ValviRel.Contracts.Services;
using ValviRel.ViewModels;
using System.ComponentModel.Composition;
using ValviRel.Contracts.Models;
using System.Windows.Controls.Primitives;
using ValviRel.Properties;
using System.Timers;

namespace ValviRel.Views
{
    [Export(typeof(IWorkspace))]
	/// <summary>
	/// ProgramGuideView.xaml の相互作用ロジック
	/// </summary>
	public partial class ProgramGuideView : UserControl, IWorkspace
	{
        [Import(typeof(IProgramGuideService))]
        public IProgramGuideService ProgramGuideService { get; set; }
        /// <summary>
        /// Guards the Loaded handler, which WPF can raise again each time the control is put back
        /// into the tree.
        /// </summary>
        bool _onceLoaded = false;
        Program _selectedProgram;

		public ProgramGuideView()
		{
			this.InitializeComponent();
            this.Loaded += ProgramGuideView_Loaded;

            // FindResource throws if the key is missing, so a bad key fails at construction.
            this.FindResource("ProgramToolTip");
		}

        void ProgramGuideView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_onceLoaded)
            {
                return;
            }

            _onceLoaded = true;

            TimeSpan nextTriggerTime;
            if (DateTime.Now.Hour < 4)
            {
                // Before 4:00 the next day change is 4:00 today; e.g. at 2:30 it fires in 1.5
                // hours.
                nextTriggerTime = DateTime.Now.Date.AddHours(4)- DateTime.Now;
            }
            else
            {
                // Otherwise it is 4:00 tomorrow: at 22:00, 2 hours to midnight plus 4 gives 6
                // hours.
                nextTriggerTime = (DateTime.Now.Date.AddDays(1) - DateTime.Now) + TimeSpan.FromHours(4);
            }
            // The extra second makes the handler run after 4:00 has passed, not just before it.
            Timer changeDaysTimer = new Timer(nextTriggerTime.TotalMilliseconds+1000);
            changeDaysTimer.Elapsed += new ElapsedEventHandler(delegate(object s, ElapsedEventArgs e2)
            {
                // System.Timers.Timer raises Elapsed on a pool thread, so UI work is handed to the
                // dispatcher.
                this.daysItemsControl.Dispatcher.Invoke(new Action(() =>
                    {
                        var context = this.daysItemsControl.DataContext;
                        // Setting DataContext to null and back forces the bindings to re-evaluate
                        // the day list.
                        this.daysItemsControl.DataContext = null;
                        this.daysItemsControl.DataContext = context;
                        this.daysItemsControl.SelectedIndex = -1;
                        changeDaysTimer.Interval = TimeSpan.FromDays(1).TotalMilliseconds;
                    }));
            });
            changeDaysTimer.Start();

            fixNowLine();

            Timer changeNowLineTimer = new Timer(60000);
            changeNowLineTimer.Elapsed += new ElapsedEventHandler((s, e2) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    fixNowLine();
                }));
            });

            changeNowLineTimer.Start();

            // 適当VMだから適当
            var vm = new ProgramGuide(0, Broadcasting.Digital);

            DataContext = vm;

        }

        private void fixNowLine()
        {
            // Takes the guide's width as measured now; a later resize shows only at the next
            // minute tick.
            nowline.Width = guideItemsControl.ActualWidth;
            TimeSpan sinceMidnight;
            if (DateTime.Now.Hour < 4)
            {
                // Same shift as TimeToTopConverter: hours before 4:00 count past 24, so 1:15
                // becomes 25.25 hours.
                sinceMidnight = (DateTime.Now - DateTime.Now.Date).Add(TimeSpan.FromHours(24));
            }
            else
            {
                sinceMidnight = DateTime.Now - DateTime.Now.Date;
            }
            // Top is the hour height times hours: with 60 per hour, 25.25 hours puts the line at
            // 1515.
            nowline.SetValue(Canvas.TopProperty, Settings.Default.ProgramGuideHourLength * sinceMidnight.TotalHours);
        }

		#region IWorkspace Member

        public string IDENTIFIER
        {
            get { return "HELLOWORLD_VIEW"; }
        }

        public FrameworkElement View
        {
            get { return this; }
        }

        public string Title
        {
            get { return "番組表Ex"; }
        }

        public void OnClose()
        {
            
        }

        public bool HasView
        {
            get { return true; }
        }

        public FrameworkElement PreferencesElement
        {
            get { return null; }
        }

		#endregion

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            var channel = button.DataContext as ValviRel.Parser.Channel;
            // Copies the header button's new rendered width onto the Channel bound to it.
            channel.Width = e.NewSize.Width;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null && element.DataContext is Program)
            {
                // The previous selection is cleared first, so only one program is marked as
                // selected at a time.
                if (this._selectedProgram != null)
                {
                    this._selectedProgram.IsSelected = false;
                }
                this._selectedProgram = (Program)element.DataContext;
                this._selectedProgram.IsSelected = true;
            }
        }

        public void Update()
        {
            var guide = DataContext as ProgramGuide;
            if (guide != null)
            {
                // Does nothing when DataContext is not a ProgramGuide, e.g. before the first
                // Loaded.
                guide.UpdateAsync();
            }
        }

        private void scroller_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double factor = 2.0;
            var scrollView = sender as ScrollViewer;
            if (scrollView != null)
            {
                // Delta is positive when the wheel rolls up, so the offset shrinks; one notch of
                // 120 moves it by 240.
                var newOffset = scrollView.VerticalOffset - e.Delta * factor;
                if (newOffset < 0)
                {
                    scrollView.ScrollToVerticalOffset(0);
                }
                else if (newOffset > scrollView.ExtentHeight)
                {
                    scrollView.ScrollToVerticalOffset(scrollView.ExtentHeight);
                }
                else
                {
                    scrollView.ScrollToVerticalOffset(newOffset);
                }
                // Marked handled so the ScrollViewer's own wheel scrolling does not run as well.
                e.Handled = true;
            }
        }

        public void Reload()
        {
            // The same null-and-restore step as the day timer, which forces every binding to
            // refresh.
            var context = this.DataContext;
            this.DataContext = null;
            this.DataContext = context;
        }

        /// <summary>
        /// Opens a separate window with a text box for the hour height; Enter or OK saves a parsed
        /// integer, closes the window and moves the now line, while non-numeric text changes
        /// nothing.
        /// </summary>
        private void 設定Button_Click(object sender, RoutedEventArgs e)
        {
            Window newWindow = new Window();
            newWindow.Width = 300;
            newWindow.Height = 200;

            var stackPanel = new StackPanel();

            var textbox = new TextBox();
            textbox.MaxLines = 1;
            textbox.Text = Settings.Default.ProgramGuideHourLength.ToString();
            textbox.KeyDown += new KeyEventHandler((s2, ew) =>
            {
                int hourLength;
                if (ew.Key == Key.Return && int.TryParse(textbox.Text, out hourLength))
                {
                    Settings.Default.ProgramGuideHourLength = hourLength;
                    Settings.Default.Save();
                    newWindow.Close();
                    fixNowLine();
                }
            });
    
            stackPanel.Children.Add(new Label() { Content = "一時間分の縦幅"});
            stackPanel.Children.Add(textbox);
            var okButton = new Button() { Content = "OK" };
            okButton.Click += new RoutedEventHandler((s, e2) =>
            {
                int hourLength;
                if (!int.TryParse(textbox.Text, out hourLength))
                {
                    return;
                }
                Settings.Default.ProgramGuideHourLength = hourLength;
                Settings.Default.Save();
                newWindow.Close();
                fixNowLine();
            });
            stackPanel.Children.Add(okButton);

            newWindow.Content = stackPanel;
            // Show rather than ShowDialog, so the guide stays usable while this window is open.
            newWindow.Show();

        }
    }
}
