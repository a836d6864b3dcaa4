/*
 * Takes a JSON request holding base64 audio and a config, saves the audio as a WAV file, and runs
 * System.Speech dictation on it to return the recognized text. DoSpeech does the work: it
 * deserializes into CaptureAudio, decodes the bytes, calls CreateFile, then feeds the same bytes
 * to a SpeechRecognitionEngine. RecognizeSpeech calls it and waits for the result.
 * RecognizeSpeechAsync runs it on a pool thread and returns an id at once. The text then goes back
 * through four host functions whose pointers RegisterCallbacksSTT stores, so that method must run
 * first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Speech.AudioFormat;
using System.Speech.Recognition;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

using Newtonsoft.Json;

namespace STT
{
    /// <summary>
    /// Holds the base64-encoded sample bytes that DoSpeech decodes.
    /// </summary>
    public class Audio
    {
        [JsonProperty("content")]
        public String content { get; set; }
    }

    /// <summary>
    /// Recognition settings from the request; CreateFile and DoSpeech read sampleRateHertz and
    /// languageCode from it.
    /// </summary>
    public class Config
    {
        [JsonProperty("profanityFilter")]
        public String profanityFilter { get; set; }

        [JsonProperty("maxAlternatives")]
        public double maxAlternatives { get; set; }

        [JsonProperty("languageCode")]
        public String languageCode { get; set; }

        [JsonProperty("encoding")]
        public String encoding { get; set; }

        [JsonProperty("sampleRateHertz")]
        public double sampleRateHertz { get; set; }

        [JsonProperty("enableWordTimeOffsets")]
        public String enableWordTimeOffsets { get; set; }
    }

    /// <summary>
    /// Root of the request JSON, shaped as {"audio":{"content":...},"config":{...}}.
    /// </summary>
    public class CaptureAudio
    {
        [JsonProperty("audio")]
        public Audio audio { get; set; }

        [JsonProperty("config")]
        public Config config { get; set; }
    }

    public static class MathHelper
    {
        /// <summary>
        /// If min is greater than max, a value below min still returns min; Clamp(5, 0, 3) gives 3.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : System.IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            else if (value.CompareTo(max) > 0) return max;
            else return value;
        }

        // Normalize 
        public static double Normalize(double value, double min, double max)
        {
            // Maps min to 0 and max to 1, so Normalize(15, 10, 20) is 0.5; when min equals max the
            // double division gives infinity or NaN.
            return (value - min) / (max - min);
        }

        // Denormalize Normal < = > 0-1
        public static double Denormalize(double value, double min, double max)
        {
            // Inverse of Normalize: Denormalize(0.5, 10, 20) is 15.
            return (value * (max - min)) + min;
        }

        // Normalize To Scale 
        public static double NormalizeScaled(double value, double min1, double max1, double min2, double max2)
        {
            // Rescales between ranges: 5 in 0..10 becomes 0.5, then 150 in 100..200.
            return Denormalize(Normalize(value, min1, max1), min2, max2);
        }
    }

    public class STT
    {
        /// <summary>
        /// Event type passed with every async result map so the host can route it.
        /// </summary>
        private const int EVENT_OTHER_SOCIAL = 75;
        /// <summary>
        /// These stay null until RegisterCallbacksSTT runs, and the task in RecognizeSpeechAsync
        /// invokes them without checking.
        /// </summary>
        private static GmlEventPreformAsyncDelegate GmlEventPreformAsync;
        private static GmlDsMapCreateDelegate GmlDsMapCreate;
        private static GmlDsMapAddDoubleDelegate GmlDsMapAddDouble;
        private static GmlDsMapAddStringDelegate GmlDsMapAddString;


        /// <summary>
        /// Each pointer arrives typed as char* and is wrapped in the delegate type declared at the
        /// bottom of the class. Position matters: event, map create, add double, add string.
        /// </summary>
        public unsafe static double RegisterCallbacksSTT(
            char* arg1, char* arg2, char* arg3, char* arg4)
        {
            GmlEventPreformAsync = Marshal.GetDelegateForFunctionPointer<GmlEventPreformAsyncDelegate>(new IntPtr(arg1));
            GmlDsMapCreate = Marshal.GetDelegateForFunctionPointer<GmlDsMapCreateDelegate>(new IntPtr(arg2));
            GmlDsMapAddDouble = Marshal.GetDelegateForFunctionPointer<GmlDsMapAddDoubleDelegate>(new IntPtr(arg3));
            GmlDsMapAddString = Marshal.GetDelegateForFunctionPointer<GmlDsMapAddStringDelegate>(new IntPtr(arg4));

            Console.WriteLine("DLL STT RegisterCallbacks");
            return 0;
        }

        /// <summary>
        /// Blocks until recognition finishes, then returns the text or DoSpeech's failure message.
        /// </summary>
        public static string RecognizeSpeech(string data)
        {
            return DoSpeech(data);
        }

        /// <summary>
        /// Joined under LocalApplicationData by GetDocumentsPath.
        /// </summary>
        private static string defaultFolderName = "DoC";
        private static string defaultWavFolder = "wavs";

        /// <summary>
        /// Builds a 44-byte PCM header plus the data in memory, then copies it to a new file. Any
        /// error is only logged, so DoSpeech goes on to recognition either way.
        /// </summary>
        public static void CreateFile(byte[] audioBuffer, CaptureAudio captureAudio)
        {
            try
            {
                var aWavStream = new MemoryStream();
                ushort channels = 1;
                // The cast drops any fractional part of the configured rate.
                uint sampRate = (uint)captureAudio.config.sampleRateHertz;

                int bits = 16;
                // One second of 16 kHz audio is 32000 bytes, so the RIFF size is 32036 and the
                // file is 32044 bytes, eight more than the RIFF size field.
                int subChunkTwoSize = audioBuffer.Length;

                // Canonical WAV format header.
                var br = new BinaryWriter(aWavStream);
                br.Write(Encoding.ASCII.GetBytes("RIFF"));                          // 00: RIFF
                br.Write(36 + subChunkTwoSize);                                     // 04: Size
                br.Write(Encoding.ASCII.GetBytes("WAVEfmt "));                      // 08: WAVEfmt 
                br.Write(BitConverter.GetBytes(16), 0, 4);                          // 16: Sub-chunk size, 16 for PCM
                br.Write((ushort)1); //lets do wave_format_pcm its more standard       // 20: AudioFormat, 1 for PCM
                br.Write(BitConverter.GetBytes(channels), 0, 2); //mono                  // 22: Num channels
                br.Write(BitConverter.GetBytes(sampRate), 0, 4);                    // 24: Sample rate
                // 16000 Hz times 1 channel times 2 bytes gives 32000 bytes per second.
                br.Write(BitConverter.GetBytes(sampRate * channels * (bits / 8))    // 28: Byte rate 
                            , 0, 4);
                br.Write(BitConverter.GetBytes(channels * (bits / 8)), 0, 2);       // 32: Block align
                br.Write(BitConverter.GetBytes(bits), 0, 2);                        // 34: Bits per sample
                br.Write(Encoding.ASCII.GetBytes("data"), 0, 4);                    // 36: Sub-chunk two (data) ID
                br.Write(BitConverter.GetBytes(subChunkTwoSize), 0, 4);             // 40: Sub-chunk two (data) size

                br.Write(audioBuffer);

                string path = GetDocumentsPath();          //   My Documents
                Guid g = Guid.NewGuid();
                // Base64 of the 16 GUID bytes is 24 characters; the '=', '+' and '/' stripped
                // below are not valid in file names.
                string GuidString = Convert.ToBase64String(g.ToByteArray());
                GuidString = GuidString.Replace("=", "");
                GuidString = GuidString.Replace("+", "");
                GuidString = GuidString.Replace("\\", "");
                GuidString = GuidString.Replace("/", "");

                // The file name is "input_", the stripped id, this timestamp and ".wav".
                string file_name = DateTime.Now.ToString("_yyyy_dd_M__HH_mm_ss");
                path = Path.Combine(path, "input_" + GuidString + file_name + ".wav");

                FileStream wavfile = new FileStream(path, FileMode.Create, FileAccess.Write);

                aWavStream.Position = 0;
                aWavStream.WriteTo(wavfile);

                Console.WriteLine("********************************************");
                Console.WriteLine("Created debug file at: " + path);
                Console.WriteLine("********************************************");

                wavfile.Close();
                aWavStream.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to create file for debuging purposes.");
                Console.WriteLine("********************************************");
                Console.WriteLine(ex.Message);
                Console.WriteLine("********************************************");
            }
        }

        /// <summary>
        /// Returns LocalApplicationData joined with the two default folder names, not My Documents.
        /// CreateDirectory also makes any missing parent folder.
        /// </summary>
        public static String GetDocumentsPath()
        {
            string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), defaultFolderName);
            strPath = Path.Combine(strPath, defaultWavFolder);

            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }
            return strPath;
        }


        /// <summary>
        /// Every exception is caught here, so callers always get a string, either the recognized
        /// text or the fixed failure message.
        /// </summary>
        public static string DoSpeech(string data)
        {
            try
            {
                Console.WriteLine("DLL STT Setup");
                string sampleRateString;
                string language;
                string audioData;

                // If "config" or "audio" is missing, the member reads below throw
                // NullReferenceException, and the catch returns the failure string.
                CaptureAudio captureAudio = JsonConvert.DeserializeObject<CaptureAudio>(data);

                // The rate goes through ToString and Convert.ToInt32 below; 16000 round-trips, but
                // a value such as 16000.5 gives a string that Convert.ToInt32 rejects with a
                // FormatException.
                sampleRateString = captureAudio.config.sampleRateHertz.ToString();
                Console.WriteLine("DLL STT Audio Rate: " + sampleRateString);

                language = captureAudio.config.languageCode.ToString();
                Console.WriteLine("DLL STT Local Setting: " + language);

                audioData = captureAudio.audio.content;

                // The decoded bytes are taken as raw 16-bit mono PCM at sampleRateHertz, as the
                // format passed to the engine below states.
                byte[] audioBuffer = Convert.FromBase64String(audioData);
                // Create debug file:
                CreateFile(audioBuffer, captureAudio);

                Console.WriteLine("DLL STT create streams");
                MemoryStream audioMemoryStream = new MemoryStream();

                BinaryWriter br = new BinaryWriter(audioMemoryStream);
                br.Write(audioBuffer);
                // BinaryWriter leaves the position at the end; rewinding lets the engine read from
                // the first sample.
                audioMemoryStream.Position = 0;

                // languageCode must name a culture such as "en-US" with an installed recognizer,
                // or this throws. The engine is disposed when this block is left.
                using SpeechRecognitionEngine recognitionEngine = new SpeechRecognitionEngine(new CultureInfo(language));

                // Sixteen-bit mono, matching the header CreateFile writes.
                SpeechAudioFormatInfo audioFormatInfo = new SpeechAudioFormatInfo(Convert.ToInt32(sampleRateString), AudioBitsPerSample.Sixteen, AudioChannel.Mono);

                recognitionEngine.SetInputToAudioStream(audioMemoryStream, audioFormatInfo);
                // Free-text dictation, so no word list is required.
                DictationGrammar dictationGrammar = new DictationGrammar();
                recognitionEngine.LoadGrammar(dictationGrammar);

                // These handlers only log; the returned text comes from Recognize's own result.
                recognitionEngine.SpeechRecognized +=
                    new EventHandler<SpeechRecognizedEventArgs>(SpeechRecognized);
                recognitionEngine.SpeechHypothesized +=
                    new EventHandler<SpeechHypothesizedEventArgs>(SpeechHypothesizing);

                Console.WriteLine("DLL STT Recongnize");
                // Recognize reads the stream and returns one result, or null when nothing is
                // recognized. Then .Text throws and the catch supplies the failure string.
                return recognitionEngine.Recognize().Text;
            }
            catch (Exception ex)
            {
                Console.WriteLine("********************************************");
                Console.WriteLine(ex.Message);
                Console.WriteLine("********************************************");
                // This fixed text takes the place of a transcript, and RecognizeSpeechAsync sends
                // it on like any other result.
                return "DLL STT Speech recognition failed!";
            }
        }

        private static void SpeechHypothesizing(object sender, SpeechHypothesizedEventArgs e)
        {
        }

        /// <summary>
        /// Logs each final phrase the engine accepts.
        /// </summary>
        private static void SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            Console.WriteLine("********************************************");
            Console.WriteLine("DLL STT I heard you say: " + e.Result.Text);
            Console.WriteLine("********************************************");
        }

        /// <summary>
        /// These signatures must match the host functions whose pointers RegisterCallbacksSTT
        /// receives; maps are int handles returned by GmlDsMapCreate.
        /// </summary>
        private delegate void GmlEventPreformAsyncDelegate(int map, int event_type);
        private delegate int GmlDsMapCreateDelegate(int n);
        private delegate bool GmlDsMapAddDoubleDelegate(int map, string key, double value);
        private delegate bool GmlDsMapAddStringDelegate(int map, string key, string value);

        /// <summary>
        /// Returns a fresh id at once, and the background task later reports the result under that
        /// same id so the caller can pair them. Unlike the file-name id, this one keeps its '=' and
        /// may contain '+' or '/'.
        /// </summary>
        public static string RecognizeSpeechAsync(string data)
        {
            String unique_id_value_for_call = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            Task.Run(() =>
                {

                    Console.WriteLine("DLL Async recognize speech");
                    string result_from_speech = DoSpeech(data);

                    Console.WriteLine("********************************************");
                    Console.WriteLine("DLL STT Speech recogniition result:" + result_from_speech);
                    Console.WriteLine("********************************************");


                    // The map handle from the host carries every value added below.
                    int map = GmlDsMapCreate.Invoke(0);

                    GmlDsMapAddString.Invoke(
                        map,
                        "type",
                        "stt_pc"
                    );

                    GmlDsMapAddString.Invoke(
                        map,
                        "id",
                        unique_id_value_for_call
                    );

                    GmlDsMapAddString.Invoke(
                        map,
                        "data",
                        result_from_speech
                    );

                    // Sent as "0" after every DoSpeech call, whatever text came back.
                    GmlDsMapAddString.Invoke(
                        map,
                        "stt_pc_status",
                        "0"
                    );

                    // Hands the filled map to the host as an event of type EVENT_OTHER_SOCIAL.
                    GmlEventPreformAsync.Invoke(
                        map,
                        EVENT_OTHER_SOCIAL
                    );
                    Console.WriteLine("DLL STT Send: " + unique_id_value_for_call);
                }
             );
            return unique_id_value_for_call;
        }
    }
}
