/// <summary>
/// The client's face on the client panel.
/// </summary>
public enum Emotion
{
    Normal,
    Happy,
    Sad
}
