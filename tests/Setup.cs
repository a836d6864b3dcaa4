using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Xunit;

// MiteRix keeps one connection for the whole process, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Setup
{
    // LocalApplicationData follows XDG_DATA_HOME here, so the tests never touch the real home folder.
    [ModuleInitializer]
    internal static void UseFreshDataFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
    }

    public static JObject Envelope(string json) => JObject.Parse(json);

    // A sentence spoken by espeak-ng, as 16 kHz 16-bit mono raw PCM made by sox.
    public static byte[] Speak(string sentence)
    {
        string wav = Path.GetTempFileName() + ".wav", raw = Path.ChangeExtension(wav, ".raw");
        Run("espeak-ng", "-v", "en-us+m3", "-s", "140", "-w", wav, sentence);
        Run("sox", wav, "-r", "16000", "-b", "16", "-c", "1", "-e", "signed-integer", "-t", "raw", raw);
        return File.ReadAllBytes(raw);
    }

    static void Run(string program, params string[] args)
    {
        using var process = Process.Start(program, args);
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }

    public static string SpeechRequest(byte[] pcm, string languageCode) =>
        new JObject
        {
            ["audio"] = new JObject { ["content"] = Convert.ToBase64String(pcm) },
            ["config"] = new JObject { ["sampleRateHertz"] = 16000, ["languageCode"] = languageCode, ["encoding"] = "LINEAR16" },
        }.ToString();
}
