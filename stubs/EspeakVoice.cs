// Stand-in for the system speech voice, which Windows supplies through COM and these machines
// lack: it implements ISpeechVoice by handing the text to espeak-ng (Debian package espeak-ng).
// There is no sound device here, so it speaks into a WAV file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace SpeechLib
{
    public class EspeakVoice : ISpeechVoice
    {
        /// <summary>The WAV file that Speak writes.</summary>
        public string wavFile;

        public EspeakVoice(string wavFile)
        {
            this.wavFile = wavFile;
            Volume = 100;
        }

        /// <summary>One of the tokens GetVoices lists; none means espeak-ng's default voice.</summary>
        public SpObjectToken Voice { get; set; }

        /// <summary>-10 (a third of the normal speed) to 10 (three times it).</summary>
        public int Rate { get; set; }

        /// <summary>0 to 100, espeak-ng's amplitude.</summary>
        public int Volume { get; set; }

        public int Speak(string Text, SpeechVoiceSpeakFlags Flags = SpeechVoiceSpeakFlags.SVSFDefault)
        {
            string arguments = string.Format("--stdin -w \"{0}\" -s {1} -a {2}", wavFile, (int)(175 * Math.Pow(3, Rate / 10.0)), Volume);
            if (Voice != null)
            {
                arguments += " -v " + ((EspeakVoiceToken)Voice).name;
            }
            using (Process espeak = espeakNg(arguments, true))
            {
                espeak.StandardInput.Write(Text);
                espeak.StandardInput.Close();
                espeak.WaitForExit();
                if (espeak.ExitCode != 0)
                {
                    throw new Exception("espeak-ng: " + espeak.StandardError.ReadToEnd());
                }
            }
            return 1;
        }

        /// <summary>Lists espeak-ng's voices; the attributes are not filtered on.</summary>
        public ISpeechObjectTokens GetVoices(string RequiredAttributes = "", string OptionalAttributes = "")
        {
            EspeakVoiceTokens tokens = new EspeakVoiceTokens();
            using (Process espeak = espeakNg("--voices", false))
            {
                espeak.StandardOutput.ReadLine();  // the header
                string line;
                while ((line = espeak.StandardOutput.ReadLine()) != null)
                {
                    tokens.list.Add(new EspeakVoiceToken { name = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1] });
                }
                espeak.WaitForExit();
            }
            return tokens;
        }

        private static Process espeakNg(string arguments, bool input)
        {
            ProcessStartInfo info = new ProcessStartInfo("espeak-ng", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = input;
            info.RedirectStandardOutput = !input;
            info.RedirectStandardError = input;
            return Process.Start(info);
        }
    }

    /// <summary>An espeak-ng voice, by the name that espeak-ng's -v takes (en-us, en-gb, ...).</summary>
    public class EspeakVoiceToken : SpObjectToken
    {
        public string name;
    }

    public class EspeakVoiceTokens : ISpeechObjectTokens
    {
        public List<SpObjectToken> list = new List<SpObjectToken>();

        public SpObjectToken Item(int Index)
        {
            return list[Index];
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
