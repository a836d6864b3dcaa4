// Stand-in for System.Speech, the Windows speech recognizer, which only throws off Windows.
// It holds only the members that STT.cs uses and hands the recognition to Debian's pocketsphinx
// (pocketsphinx_continuous, with the models of pocketsphinx-en-us and the like).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Speech.AudioFormat;

namespace System.Speech.AudioFormat
{
    public enum AudioBitsPerSample
    {
        Eight = 8,
        Sixteen = 16
    }

    public enum AudioChannel
    {
        Mono = 1,
        Stereo = 2
    }

    public class SpeechAudioFormatInfo
    {
        /// <summary>
        /// The bits and channel arguments are dropped here, unlike System.Speech, whose
        /// SpeechAudioFormatInfo keeps them as BitsPerSample and ChannelCount; only the sample rate
        /// reaches pocketsphinx.
        /// </summary>
        public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
        {
            SamplesPerSecond = samplesPerSecond;
        }

        public int SamplesPerSecond { get; }
    }
}

namespace System.Speech.Recognition
{
    public class Grammar
    {
    }

    public class DictationGrammar : Grammar
    {
    }

    public class RecognitionResult
    {
        internal RecognitionResult(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class SpeechRecognizedEventArgs : EventArgs
    {
        internal SpeechRecognizedEventArgs(RecognitionResult result)
        {
            Result = result;
        }

        public RecognitionResult Result { get; }
    }

    public class SpeechHypothesizedEventArgs : EventArgs
    {
        internal SpeechHypothesizedEventArgs(RecognitionResult result)
        {
            Result = result;
        }

        public RecognitionResult Result { get; }
    }

    public class SpeechRecognitionEngine : IDisposable
    {
        private const string ModelFolder = "/usr/share/pocketsphinx/model";
        private readonly string modelPath;
        private readonly string modelName;
        private Stream audioStream;
        private SpeechAudioFormatInfo audioFormat;

        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;
        public event EventHandler<SpeechHypothesizedEventArgs> SpeechHypothesized;

        /// <summary>
        /// Throws, as Windows does without a recognizer for the culture, when no pocketsphinx
        /// model is installed for it.
        /// </summary>
        public SpeechRecognitionEngine(CultureInfo culture)
        {
            modelName = culture.Name.ToLowerInvariant();
            modelPath = Path.Combine(ModelFolder, modelName);
            if (!Directory.Exists(Path.Combine(modelPath, modelName)))
            {
                throw new ArgumentException("No recognizer of the required ID found.", nameof(culture));
            }
        }

        public void SetInputToAudioStream(Stream audioSource, SpeechAudioFormatInfo audioFormat)
        {
            audioStream = audioSource;
            this.audioFormat = audioFormat;
        }

        /// <summary>
        /// The grammar is ignored here: pocketsphinx always decodes with the culture's language
        /// model and dictionary, whereas System.Speech recognizes only against the grammars that
        /// were loaded.
        /// </summary>
        public void LoadGrammar(Grammar grammar)
        {
        }

        // Each Recognize call ends its own pocketsphinx process, so nothing is left to release.
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the first phrase that pocketsphinx hears in the stream, or null when it hears none.
        /// </summary>
        public RecognitionResult Recognize()
        {
            string rawFile = Path.GetTempFileName();
            try
            {
                using (FileStream file = File.Create(rawFile))
                {
                    audioStream.CopyTo(file);
                }

                ProcessStartInfo start = new ProcessStartInfo("pocketsphinx_continuous")
                {
                    RedirectStandardOutput = true
                };
                foreach (string arg in new[] {
                    "-infile", rawFile,
                    "-samprate", audioFormat.SamplesPerSecond.ToString(CultureInfo.InvariantCulture),
                    "-hmm", Path.Combine(modelPath, modelName),
                    "-lm", Path.Combine(modelPath, modelName + ".lm.bin"),
                    "-dict", Path.Combine(modelPath, "cmudict-" + modelName + ".dict"),
                    "-logfn", "/dev/null" })
                {
                    start.ArgumentList.Add(arg);
                }

                string phrase = null;
                using (Process process = Process.Start(start))
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        if (phrase == null && line.Trim() != "")
                        {
                            phrase = line.Trim();
                        }
                    }
                    process.WaitForExit();
                }

                if (phrase == null)
                {
                    return null;
                }
                RecognitionResult result = new RecognitionResult(phrase);
                SpeechHypothesized?.Invoke(this, new SpeechHypothesizedEventArgs(result));
                SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs(result));
                return result;
            }
            finally
            {
                File.Delete(rawFile);
            }
        }
    }
}
