using Climbmageddon;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Loads the plug-in once, as the loader does, and starts the one player that the collision patches count on.
/// </summary>
public abstract class GameTest
{
    protected static ENT_Player player;

    protected GameTest()
    {
        if (player == null)
        {
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            player = new GameObject("Player").AddComponent<ENT_Player>();
        }
    }

    protected static T Add<T>(Transform parent = null) where T : Component, new()
    {
        GameObject gameObject = new GameObject(typeof(T).Name);
        gameObject.transform.parent = parent;
        return gameObject.AddComponent<T>();
    }

    protected static void Step(int steps = 1)
    {
        for (int step = 0; step < steps; step++)
        {
            Engine.Step();
        }
    }
}
