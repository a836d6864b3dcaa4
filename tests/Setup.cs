using System;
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
}
