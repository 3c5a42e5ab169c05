/*
 * Builds a small scene with the plug-in first, then a game manager, a player, a crate prop with a
 * rigidbody and a unit-box collider, and a level initializer. It runs ten engine steps and prints
 * the crate's clip, speed, and whoosh volume and pitch.
 */
using System;
using Climbmageddon;
using UnityEngine;

namespace Example;

public static class Program
{
    /// <summary>
    /// Loads the plug-in as the loader does, then starts a small level as the game does.
    /// </summary>
    public static void Main()
    {
        // AddComponent runs Awake at once, so the plug-in is set up before the game manager is
        // created.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        new GameObject("GameManager").AddComponent<CL_GameManager>();
        new GameObject("Player").AddComponent<ENT_Player>();

        GameObject crate = new GameObject("Crate");
        Rigidbody rigid = crate.AddComponent<Rigidbody>();
        crate.AddComponent<Collider>().bounds = new Bounds(new Vector3(), new Vector3(1.0f, 1.0f, 1.0f));
        crate.AddComponent<CL_Prop>();

        new GameObject("Initializer").AddComponent<CL_Initializer>();

        for (int step = 0; step < 10; step++)
        {
            Engine.Step();
        }

        AudioSource source = crate.GetComponent<AudioSource>();
        Console.WriteLine($"Prop playing {source.clip.name}, speed: {rigid.linearVelocity.magnitude:0.0} m/s, swoosh volume: {source.volume:0.00}, pitch: {source.pitch:0.00}");
    }
}
