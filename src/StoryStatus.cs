/// <summary>
/// Where the player is with a story: not begun, being read, or won.
/// </summary>
public enum StoryStatus
{
    AVAILABLE,
    READING,
    COMPLETED
}
