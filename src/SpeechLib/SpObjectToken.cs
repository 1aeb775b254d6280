namespace SpeechLib
{
    /// <summary>
    /// A voice token, as ISpeechVoice.Voice and ISpeechObjectTokens.Item hand it; callers only pass
    /// it on.
    /// </summary>
    public interface SpObjectToken
    {
    }
}
