/// <summary>
/// The kind of an action tag in a passage's timeline, as Chat.CreateTimelineEntry reads it.
/// </summary>
public enum ActionType
{
    PAUSE,
    TIME,
    WRITE,
    ERASE,
    RAIN,
    BLOOD,
    SHATTER,
    FADE_TO_BLACK,
    FAKE_DEATH,
    INTRO,
    SOUND,
    IDENTIFY,
    ISP,
    CHECKPOINT,
    GENERAL_NOTIFICATION
}
