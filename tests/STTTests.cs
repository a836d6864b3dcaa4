/*
 * Checks STT.RecognizeSpeech on speech that espeak-ng produces. The checks cover its fixed failure
 * text and the debug WAV file it writes, and also the range helpers of MathHelper.
 */
using System;
using System.IO;
using System.Linq;
using STT;
using Xunit;
using static Setup;

public class STTTests
{
    const string Failed = "DLL STT Speech recognition failed!";

    [Fact]
    public void RecognizesSpokenSentenceAndWritesDebugWav()
    {
        byte[] pcm = Speak("hello world");
        var folder = new DirectoryInfo(STT.STT.GetDocumentsPath());
        var before = folder.GetFiles("input_*.wav").Select(f => f.Name).ToList();

        Assert.Equal("hello world", STT.STT.RecognizeSpeech(SpeechRequest(pcm, "en-US")));

        // Recognition writes an input_*.wav file into the documents folder. Listing the files from
        // before the call singles out the new one.
        var wav = folder.GetFiles("input_*.wav").Single(f => !before.Contains(f.Name));
        byte[] header = File.ReadAllBytes(wav.FullName);
        // The file is a 44-byte header followed by the PCM data. The RIFF size at offset 4 is the
        // file length minus 8, and the data size at offset 40 is the PCM length. For example,
        // 32000 bytes of PCM give a 32044-byte file with a RIFF size of 32036.
        Assert.Equal(44 + pcm.Length, header.Length);
        Assert.Equal(36 + pcm.Length, BitConverter.ToInt32(header, 4));
        Assert.Equal(pcm.Length, BitConverter.ToInt32(header, 40));
    }

    [Fact]
    public void SilenceMissingModelAndMissingConfigGiveTheFailureText()
    {
        // 32000 zero bytes are one second of silence at 16 kHz, 16-bit mono. fr-FR has no
        // pocketsphinx model, and the last request has no config. All three cases give the failure
        // text.
        Assert.Equal(Failed, STT.STT.RecognizeSpeech(SpeechRequest(new byte[32000], "en-US")));
        Assert.Equal(Failed, STT.STT.RecognizeSpeech(SpeechRequest(Speak("hello world"), "fr-FR")));
        Assert.Equal(Failed, STT.STT.RecognizeSpeech("{\"audio\":{\"content\":\"AAAA\"}}"));
    }

    [Fact]
    public void MathHelperClampsAndMapsBetweenRanges()
    {
        Assert.Equal(0, MathHelper.Clamp(-5, 0, 10));
        Assert.Equal(5, MathHelper.Clamp(5, 0, 10));
        Assert.Equal(10, MathHelper.Clamp(15, 0, 10));
        Assert.Equal(0.5, MathHelper.Normalize(5, 0, 10));
        Assert.Equal(150, MathHelper.Denormalize(0.5, 100, 200));
        // 5 in the range 0 to 10 normalizes to 0.5, and 0.5 mapped into the range 100 to 200 gives
        // 150.
        Assert.Equal(150, MathHelper.NormalizeScaled(5, 0, 10, 100, 200));
    }
}
