/*
 * Cross-platform video view whose playback is done by a platform renderer: Play, Pause and Stop
 * only raise events for the renderer to handle. The renderer writes Status and Duration back
 * through the explicit IVideoPlayerController members, because the public properties have no
 * setter. Position can be set from outside. Whenever Duration or Position changes, a change
 * callback recomputes TimeToEnd, so that value is always derived and never set directly.
 */
using System;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// Shows a video. The platform renderer plays it: it handles the Play/Pause/Stop requests and
    /// reports Status, Duration and Position back through IVideoPlayerController.
    /// </summary>
    public class VideoPlayer : View, IVideoPlayerController
    {
        /// <summary>
        /// If no renderer has subscribed to these events, Play, Pause and Stop do nothing.
        /// </summary>
        public event EventHandler PlayRequested;
        public event EventHandler PauseRequested;
        public event EventHandler StopRequested;

        public static readonly BindableProperty AreTransportControlsEnabledProperty =
            BindableProperty.Create(nameof(AreTransportControlsEnabled), typeof(bool), typeof(VideoPlayer), true);

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null);

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);

        /// <summary>
        /// Read-only bindable property: only code holding this private key can set Status, which is
        /// why the setter exists only on the explicit interface member.
        /// </summary>
        private static readonly BindablePropertyKey StatusPropertyKey =
            BindableProperty.CreateReadOnly(nameof(Status), typeof(VideoStatus), typeof(VideoPlayer), VideoStatus.NotReady);

        /// <summary>
        /// Public handle that bindings and styles use to read Status; writing to it needs the
        /// private key.
        /// </summary>
        public static readonly BindableProperty StatusProperty = StatusPropertyKey.BindableProperty;

        /// <summary>
        /// Each change of Duration recomputes TimeToEnd; for example, Duration 2:00 with Position
        /// 0:30 gives 1:30.
        /// </summary>
        private static readonly BindablePropertyKey DurationPropertyKey =
            BindableProperty.CreateReadOnly(nameof(Duration), typeof(TimeSpan), typeof(VideoPlayer), new TimeSpan(),
                propertyChanged: (bindable, oldValue, newValue) => ((VideoPlayer)bindable).SetTimeToEnd());

        public static readonly BindableProperty DurationProperty = DurationPropertyKey.BindableProperty;

        /// <summary>
        /// Unlike Duration, this property can be set publicly, and each change also refreshes
        /// TimeToEnd.
        /// </summary>
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(TimeSpan), typeof(VideoPlayer), new TimeSpan(),
                propertyChanged: (bindable, oldValue, newValue) => ((VideoPlayer)bindable).SetTimeToEnd());

        private static readonly BindablePropertyKey TimeToEndPropertyKey =
            BindableProperty.CreateReadOnly(nameof(TimeToEnd), typeof(TimeSpan), typeof(VideoPlayer), new TimeSpan());

        public static readonly BindableProperty TimeToEndProperty = TimeToEndPropertyKey.BindableProperty;

        public bool AreTransportControlsEnabled
        {
            set { SetValue(AreTransportControlsEnabledProperty, value); }
            get { return (bool)GetValue(AreTransportControlsEnabledProperty); }
        }

        public VideoSource Source
        {
            set { SetValue(SourceProperty, value); }
            get { return (VideoSource)GetValue(SourceProperty); }
        }

        public bool AutoPlay
        {
            set { SetValue(AutoPlayProperty, value); }
            get { return (bool)GetValue(AutoPlayProperty); }
        }

        /// <summary>
        /// Read-only for the app; only the renderer sets it, through IVideoPlayerController.
        /// </summary>
        public VideoStatus Status
        {
            get { return (VideoStatus)GetValue(StatusProperty); }
        }

        /// <summary>
        /// The explicit implementation gives the renderer, through the interface, a setter that
        /// code using VideoPlayer directly does not see.
        /// </summary>
        VideoStatus IVideoPlayerController.Status
        {
            set { SetValue(StatusPropertyKey, value); }
            get { return Status; }
        }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
        }

        TimeSpan IVideoPlayerController.Duration
        {
            set { SetValue(DurationPropertyKey, value); }
            get { return Duration; }
        }

        public TimeSpan Position
        {
            set { SetValue(PositionProperty, value); }
            get { return (TimeSpan)GetValue(PositionProperty); }
        }

        /// <summary>
        /// What is left to play: Duration less Position.
        /// </summary>
        public TimeSpan TimeToEnd
        {
            get { return (TimeSpan)GetValue(TimeToEndProperty); }
        }

        /// <summary>
        /// Only signals the renderer; this call leaves Status unchanged, so whether playback
        /// started can only be seen in Status.
        /// </summary>
        public void Play()
        {
            PlayRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            PauseRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            StopRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The result is not clamped: if Position is past Duration, or Duration is still zero,
        /// TimeToEnd comes out negative.
        /// </summary>
        private void SetTimeToEnd()
        {
            SetValue(TimeToEndPropertyKey, Duration - Position);
        }
    }
}
