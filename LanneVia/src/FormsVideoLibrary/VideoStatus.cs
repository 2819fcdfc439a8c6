/*
 * Lists three video playback states: not ready, playing and paused.
 */
namespace FormsVideoLibrary
{
    public enum VideoStatus
    {
        NotReady, Playing, Paused
    }
}
