// Stand-in for BepInEx's log source: it writes each line to the console.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    private readonly string sourceName;

    public ManualLogSource(string sourceName)
    {
        this.sourceName = sourceName;
    }

    public void LogInfo(object data) => Console.WriteLine($"[Info: {sourceName}] {data}");
}
