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

    /// <summary>
    /// Makes the object an item that the patches leave alone: tagged so, or with a persistent pickup listener for no tag.
    /// </summary>
    protected static T AsKeptItem<T>(T component, string tag) where T : Component
    {
        Item_Object item = component.gameObject.AddComponent<Item_Object>();
        if (tag == null)
        {
            item.pickupEvent.persistentListeners = 1;
        }
        else
        {
            item.itemData.tags.Add(tag);
        }

        return component;
    }

    protected static readonly string[] keptTags = { "flashlight", "required", "crafting", null };

    protected static void Step(int steps = 1)
    {
        for (int step = 0; step < steps; step++)
        {
            Engine.Step();
        }
    }
}
