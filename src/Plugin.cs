/*
 * Plugin entry point: it loads the swoosh clip from a bundle file found under the plugin folder,
 * applies every patch in Patches, then raises the audio voice limits. The clip must be loaded
 * before patching, because CLPropStart assigns it to each prop.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Climbmageddon;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
public class Plugin : BaseUnityPlugin
{
    internal static new ManualLogSource Logger;
    public static AudioClip swoosh;
    
    private void Awake()
    {
        Logger = base.Logger;
        
        // Searches all subfolders of the plugin path for a file named exactly "climbmageddon" and
        // uses the first match; First throws if none is found.
        AssetBundle bundle =
            AssetBundle.LoadFromFile(
                Directory.GetFiles(Paths.PluginPath, "climbmageddon", SearchOption.AllDirectories).First());
            
        swoosh = bundle.LoadAsset<AudioClip>("swoosh");
        Logger.LogInfo("Bundle data loaded");

        Harmony.CreateAndPatchAll(typeof(Patches));
        
        Logger.LogInfo("Patches applied");
        
        // Every projectile prop carries a looping source, so the voice limits are raised. Reset
        // applies the new configuration by restarting the audio system.
        AudioConfiguration configuration = AudioSettings.GetConfiguration();
        configuration.numVirtualVoices = 512;
        configuration.numRealVoices = 255;
        AudioSettings.Reset(configuration);

        Logger.LogInfo("Audio settings changed");
    }
}

/// <summary>
/// Constants read by the BepInPlugin attribute above.
/// </summary>
public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "Climbmageddon";
    public const string PLUGIN_NAME = "Climbmageddon";
    public const string PLUGIN_VERSION = "1.0.0";
}
