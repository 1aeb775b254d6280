using System;
using SpeechLib;

/// <summary>
/// Speaks the line given on the command line with the stand-in voice, into speech.wav.
/// </summary>
class SpeakExample
{
    static void Main(string[] args)
    {
        ISpeechVoice voice = new EspeakVoice("speech.wav");
        foreach (EspeakVoiceToken token in voice.GetVoices())
        {
            if (token.name == "en-gb")
            {
                voice.Voice = token;
            }
        }
        voice.Rate = 2;
        voice.Volume = 80;
        voice.Speak(string.Join(" ", args));
        Console.WriteLine("spoken into speech.wav");
    }
}
