using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SpaceClaim.Api.V251;
using SelsaTo.Extensibility;

namespace SelsaTo
{
    /// <summary>
    /// The playback panel of the active simulation: record, play and pause, step, jump to the
    /// start or end, repeat, and a timeline slider over the recorded frames. It follows whichever
    /// simulation controller is active.
    /// </summary>
    public partial class PlaybackControllerView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Play and pause go through this command, because it stays allowed while the playback
        /// animation runs.
        /// </summary>
        private static Command s_playCommand;

        private SimulationController m_controller;

        /// <summary>
        /// Set while the panel shows the controller's state, so moving the slider from code does
        /// not jump.
        /// </summary>
        private bool m_refreshing;

        public PlaybackControllerView()
        {
            InitializeComponent();

            RecordImage.Source = ToImageSource(Properties.Resources.RecordImage);
            SkipStartImage.Source = ToImageSource(Properties.Resources.SkipStartImage);
            StepBackImage.Source = ToImageSource(Properties.Resources.StepBackImage);
            PlayImage.Source = ToImageSource(Properties.Resources.PlayImage);
            StepForwardImage.Source = ToImageSource(Properties.Resources.StepForwardImage);
            SkipEndImage.Source = ToImageSource(Properties.Resources.SkipEndImage);
            RepeatImage.Source = ToImageSource(Properties.Resources.RepeatImage);

            RecordButton.ToolTip = Properties.Resources.PlayHint;
            SkipStartButton.ToolTip = Properties.Resources.StepStartHint;
            StepBackButton.ToolTip = Properties.Resources.StepBackwardHint;
            PlayButton.ToolTip = Properties.Resources.PlaybackPlayHint;
            StepForwardButton.ToolTip = Properties.Resources.StepForwardHint;
            SkipEndButton.ToolTip = Properties.Resources.StepEndHint;
            RepeatButton.ToolTip = Properties.Resources.RepeatHint;
            TimeText.ToolTip = Properties.Resources.TimeTextHint;
            EndTimeText.ToolTip = Properties.Resources.TimeEndTextHint;

            if (s_playCommand == null)
            {
                s_playCommand = Command.Create("SelsaTo.Playback.Play");
                s_playCommand.IsWriteBlock = false;
                s_playCommand.Executing += PlayCommand_Executing;
            }

            SimulationController.ActiveSimulationControllerChanged += SimulationController_ActiveSimulationControllerChanged;
            SetController(SimulationController.ActiveSimulationOrNull);
        }

        /// <summary>
        /// Lets the mouse wheel over the panel step one frame back or forth.
        /// </summary>
        public void RegisterMouseWheel()
        {
            MouseWheel += PlaybackControllerView_MouseWheel;
        }

        /// <summary>
        /// Stops the panel from following the simulation, before it is replaced.
        /// </summary>
        public void UnregisterPlaybackControllerView()
        {
            MouseWheel -= PlaybackControllerView_MouseWheel;
            SimulationController.ActiveSimulationControllerChanged -= SimulationController_ActiveSimulationControllerChanged;
            SetController(null);
        }

        private void SimulationController_ActiveSimulationControllerChanged(object sender, EventArgs e)
        {
            SetController(SimulationController.ActiveSimulationOrNull);
        }

        private void SetController(SimulationController controller)
        {
            if (m_controller != null)
            {
                m_controller.AnimationStep -= Controller_Changed;
                m_controller.HaveStepped -= Controller_Changed;
                m_controller.Paused -= Controller_Changed;
                m_controller.Stopped -= Controller_Changed;
                m_controller.Recording -= Controller_Changed;
                m_controller.AnimationCompleted -= Controller_Changed;
                m_controller.DurationChanged -= Controller_Changed;
                m_controller.StrideChanged -= Controller_Changed;
                m_controller.Truncated -= Controller_Changed;
            }
            m_controller = controller;
            if (m_controller != null)
            {
                m_controller.AnimationStep += Controller_Changed;
                m_controller.HaveStepped += Controller_Changed;
                m_controller.Paused += Controller_Changed;
                m_controller.Stopped += Controller_Changed;
                m_controller.Recording += Controller_Changed;
                m_controller.AnimationCompleted += Controller_Changed;
                m_controller.DurationChanged += Controller_Changed;
                m_controller.StrideChanged += Controller_Changed;
                m_controller.Truncated += Controller_Changed;
            }
            RefreshState();
        }

        /// <summary>
        /// Controller events may come from another thread; the panel is updated on its own.
        /// </summary>
        private void Controller_Changed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(RefreshState));
        }

        /// <summary>
        /// Shows the frame, times and running state of the controller. Without recorded frames
        /// only the record button is enabled; while the animation runs only play/pause and record
        /// are.
        /// </summary>
        private void RefreshState()
        {
            m_refreshing = true;
            try
            {
                SimulationController controller = m_controller;
                bool hasFrames = controller != null && controller.ValidSimulation && controller.IsSimulating;
                bool running = hasFrames && controller.IsRunning;

                RecordButton.IsEnabled = controller != null;
                RecordImage.Source = ToImageSource(running && controller.IsRunningRecording ? Properties.Resources.StopImage : Properties.Resources.RecordImage);
                PlayButton.IsEnabled = hasFrames && !(running && controller.IsRunningRecording);
                PlayImage.Source = ToImageSource(running ? Properties.Resources.PauseImage : Properties.Resources.PlayImage);
                SkipStartButton.IsEnabled = StepBackButton.IsEnabled = StepForwardButton.IsEnabled = SkipEndButton.IsEnabled = hasFrames && !running;
                TimelineSlider.IsEnabled = hasFrames && !running;
                RepeatButton.IsEnabled = controller != null;
                RepeatButton.IsChecked = controller != null && controller.Repeat;

                if (hasFrames)
                {
                    TimelineSlider.Maximum = controller.EndFrame;
                    TimelineSlider.Value = controller.CurrentFrame;
                    TimeText.Text = UnitHelper.Time.Format(controller.CurrentTime);
                    EndTimeText.Text = UnitHelper.Time.Format(controller.EndTime);
                }
                else
                {
                    TimelineSlider.Maximum = 0;
                    TimelineSlider.Value = 0;
                    TimeText.Text = "";
                    EndTimeText.Text = "";
                }
            }
            finally
            {
                m_refreshing = false;
            }
        }

        /// <summary>
        /// Pauses a running playback, or plays the recorded frames from the current frame; at the
        /// last frame the playback starts over from the first.
        /// </summary>
        private static void PlayCommand_Executing(object sender, CommandExecutingEventArgs e)
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null || !controller.IsSimulating)
            {
                return;
            }
            if (controller.IsRunning)
            {
                if (!controller.IsRunningRecording)
                {
                    controller.Pause();
                }
                return;
            }
            if (controller.IsEndOfPlayBack)
            {
                controller.JumpToFrame(0, false);
            }
            controller.Play(false);
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            s_playCommand.Execute();
            RefreshState();
        }

        /// <summary>
        /// Recording goes through the ribbon's play command, which checks the licence and the
        /// document first, and stops a running recording.
        /// </summary>
        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            ModificationManager.PlayStopCapsule.Command.Execute();
            RefreshState();
        }

        private void SkipStartButton_Click(object sender, RoutedEventArgs e)
        {
            JumpTo(0);
        }

        private void SkipEndButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_controller != null)
            {
                JumpTo(m_controller.EndFrame);
            }
        }

        private void StepBackButton_Click(object sender, RoutedEventArgs e)
        {
            Step(-1);
        }

        private void StepForwardButton_Click(object sender, RoutedEventArgs e)
        {
            Step(1);
        }

        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_controller != null)
            {
                m_controller.Repeat = RepeatButton.IsChecked == true;
            }
        }

        private void TimelineSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_refreshing)
            {
                JumpTo((ulong)Math.Round(e.NewValue));
            }
        }

        private void PlaybackControllerView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Step(e.Delta > 0 ? 1 : -1);
            e.Handled = true;
        }

        /// <summary>
        /// Moves the given number of frames, staying within the recorded frames.
        /// </summary>
        private void Step(int frames)
        {
            if (m_controller == null)
            {
                return;
            }
            ulong current = m_controller.CurrentFrame;
            if (frames < 0)
            {
                JumpTo(current > 0 ? current - 1 : 0);
            }
            else
            {
                JumpTo(Math.Min(current + 1, m_controller.EndFrame));
            }
        }

        /// <summary>
        /// Shows a recorded frame; nothing happens while the animation runs or without frames.
        /// </summary>
        private void JumpTo(ulong frame)
        {
            SimulationController controller = m_controller;
            if (controller == null || !controller.IsSimulating || controller.IsRunning)
            {
                return;
            }
            controller.JumpToFrame(frame, false);
            RefreshState();
        }

        private static ImageSource ToImageSource(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
