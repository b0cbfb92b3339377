// Replacement for Hound.Debug.TimeRuler: the game only declares a field of this type.
namespace Hound.Debug
{
    public class TimeRuler
    {
    }
}
