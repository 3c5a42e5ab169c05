// Stand-in for the BepInEx loader, which can't run here: the plug-in attribute, base class and plugins folder.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.Name = Name;
    }

    public string Name { get; }
}

public class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }

    protected ManualLogSource Logger { get; }
}

public static class Paths
{
    public static string PluginPath = AppContext.BaseDirectory;
}
