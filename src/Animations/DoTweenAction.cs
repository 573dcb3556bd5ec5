/*
 * Names four tween playback actions: play, play backwards, restart, rewind.
 */
namespace SelviNia.Animations
{
    public enum DoTweenAction
    {
        Play,
        PlayBackwards,
        Restart,
        Rewind
    }
}
