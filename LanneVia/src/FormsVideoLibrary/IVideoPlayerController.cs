/*
 * Contract exposing a settable video playback status and total duration.
 */
using System;

namespace FormsVideoLibrary
{
    public interface IVideoPlayerController
    {
        VideoStatus Status { set; get; }

        TimeSpan Duration { set; get; }
    }
}
