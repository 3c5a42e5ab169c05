/*
 * Checks that creating a game manager after the plug-in yields the swoosh clip, 512 virtual and
 * 255 real voices and a cheated run. It also checks that a plugins folder without the bundle makes
 * loading throw.
 */
using System;
using System.IO;
using BepInEx;
using Climbmageddon;
using UnityEngine;
using Xunit;

namespace Tests;

public class PluginTests : GameTest
{
    [Fact]
    public void LoadingReadsTheSwooshRaisesVoicesAndMarksEveryRunAsModified()
    {
        CommandConsole.hasCheated = false;

        Add<CL_GameManager>();

        Assert.Equal("swoosh", Plugin.swoosh.name);
        Assert.Equal(512, AudioSettings.GetConfiguration().numVirtualVoices);
        Assert.Equal(255, AudioSettings.GetConfiguration().numRealVoices);
        Assert.True(CommandConsole.hasCheated);
    }

    [Fact]
    public void LoadingWithNoBundleUnderThePluginsFolderThrows()
    {
        string pluginPath = Paths.PluginPath;
        Paths.PluginPath = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Assert.Throws<InvalidOperationException>(() => new GameObject().AddComponent<Plugin>());
        }
        finally
        {
            // The path is static, so it is put back even when the assertion fails.
            Paths.PluginPath = pluginPath;
        }
    }
}
