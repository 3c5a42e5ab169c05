/*
 * Checks the prop and collision patches by stepping props built from a rigidbody and an optional
 * box collider, and by giving the shared player hits from fresh bodies. Props gain a looping
 * swoosh source and a PropController and are launched, unless they are kept items or sit under
 * some denizens. Whoosh volume and pitch follow speed and size, slow props are kept moving, and
 * props far outside some levels are sent back. Hits hurt, push and unhook the player once per body
 * per half second.
 */
using System;
using System.Linq;
using Climbmageddon;
using UnityEngine;
using Xunit;

namespace Tests;

public class PropTests : GameTest
{
    /// <summary>
    /// Without a size no collider is added, and such a prop reads a PropController size of 0.5.
    /// </summary>
    private static CL_Prop Prop(Component owner = null, float size = 0.0f)
    {
        CL_Prop prop = Add<CL_Prop>(owner?.transform);
        prop.gameObject.AddComponent<Rigidbody>();
        if (size > 0.0f)
        {
            prop.gameObject.AddComponent<Collider>().bounds = new Bounds(new Vector3(), new Vector3(size, size, size));
        }

        return prop;
    }

    /// <summary>
    /// prop.rigid is only set in CL_Prop.Start, so call this after a Step; nothing moves the
    /// position afterwards.
    /// </summary>
    private static void Place(CL_Prop prop, float x, float velocityX)
    {
        prop.rigid.position = new Vector3(x, 0.0f, 0.0f);
        prop.rigid.linearVelocity = new Vector3(velocityX, 0.0f, 0.0f);
    }

    private static Rigidbody Hit(float speed, float playerSpeed = 0.0f, bool grounded = false)
    {
        // The player is shared by all tests, so its state is reset first. Each hit uses a new
        // body, so the once-per-body rule never blocks it.
        player.health = 100.0f;
        player.hanging = true;
        player.velocity = new Vector3(playerSpeed, 0.0f, 0.0f);
        player.grounded = grounded;
        player.forces = new Vector3();
        Rigidbody rigid = Add<Rigidbody>();
        rigid.linearVelocity = new Vector3(speed, 0.0f, 0.0f);
        player.OnControllerColliderHit(new ControllerColliderHit { rigidbody = rigid });
        return rigid;
    }

    [Fact]
    public void PropsNeverGetStuck()
    {
        CL_Prop prop = Prop();
        prop.stuck = true;

        Step();
        // Stick is called again after Start to check that it no longer makes the body kinematic.
        prop.Stick();

        Assert.False(prop.stuck);
        Assert.False(prop.rigid.isKinematic);
    }

    [Fact]
    public void HeavyRebarHitsAreQuieter()
    {
        CL_Prop rebar = Prop();
        rebar.entityPrefabID = "Prop_REBAR_Long";
        CL_Prop pipe = Prop();
        pipe.entityPrefabID = "Prop_Pipe";
        foreach ((CL_Prop prop, string name, float maxVolume) in new[] { (rebar, "Heavy Hit", 1.0f), (rebar, "Heavy Hit", 0.2f), (rebar, "Light Hit", 1.0f), (pipe, "Heavy Hit", 1.0f) })
        {
            prop.hitSounds.Add(new CL_Prop.PropAudioEffect { name = name, maxVolume = maxVolume });
        }

        Step();

        // Only the rebar's Heavy Hit at 1.0 drops, to 0.4; its 0.2 copy, its light hit and the
        // pipe keep their volumes.
        Assert.Equal(new[] { 0.4f, 0.2f, 1.0f, 1.0f }, rebar.hitSounds.Concat(pipe.hitSounds).Select(sound => sound.maxVolume));
    }

    [Fact]
    public void PropsBecomeWhooshingProjectiles()
    {
        CL_Prop prop = Prop(size: 1.0f);

        Step();

        AudioSource source = prop.GetComponent<AudioSource>();
        PropController controller = prop.GetComponent<PropController>();
        Assert.Same(Plugin.swoosh, source.clip);
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal((1.0f, AudioRolloffMode.Linear), (source.spatialBlend, source.rolloffMode));
        // 0.87 is the length of the unit box's extents (0.5, 0.5, 0.5), √0.75; 1.37 and 4.87 are
        // 0.5 and 4.0 above it.
        Assert.Equal(1.37f, source.minDistance, 0.01f);
        Assert.Equal(4.87f, source.maxDistance, 0.01f);
        Assert.Equal(0.87f, controller.size, 0.01f);
        Assert.Same(source, controller.source);
        Assert.Same(prop.rigid, controller.rigid);
        Assert.Equal(15.0f, prop.rigid.linearVelocity.magnitude, 0.001f);
    }

    [Fact]
    public void OnlyPropsOutsideDenizensThatAreNotKeptItemsWhoosh()
    {
        CL_Prop bare = Prop();
        CL_Prop underSlugGrub = Prop(Add<DEN_SlugGrub>());
        CL_Prop[] quiet = keptTags.Select(tag => AsKeptItem(Prop(), tag)).Append(Prop(Add<DEN_Bloodbug>())).ToArray();

        Step();

        Assert.Equal(0.5f, bare.GetComponent<PropController>().size);
        Assert.NotNull(underSlugGrub.GetComponent<PropController>());
        // The three tags, and the null entry for a persistent pickup listener, make kept items;
        // neither they nor the prop under a bloodbug get either component.
        Assert.All(quiet, prop => Assert.Null(prop.GetComponent<PropController>() ?? (Component)prop.GetComponent<AudioSource>()));
    }

    [Fact]
    public void ProjectilesNeverRest()
    {
        CL_Prop[] props = { Prop(), Prop(), Prop() };
        Step();
        props[0].rigid.linearVelocity = new Vector3(0.05f, 0.0f, 0.0f);
        props[1].rigid.linearVelocity = new Vector3(0.0f, 1.0f, 0.0f);
        props[2].rigid.linearVelocity = new Vector3(0.0f, 0.0f, 20.0f);

        Step();

        // A nearly still prop is raised to 5 m/s, one at 1 m/s keeps its direction at 5, and one
        // at 20 is left alone.
        Assert.Equal(5.0f, props[0].rigid.linearVelocity.magnitude, 0.001f);
        Assert.Equal(5.0f, props[1].rigid.linearVelocity.y, 0.001f);
        Assert.Equal(20.0f, props[2].rigid.linearVelocity.z, 0.001f);
    }

    [Fact]
    public void ProjectilesWhooshBySpeed()
    {
        CL_Prop prop = Prop();
        Step();

        // For a 0.5-size prop, volume rises linearly from 0 at 10 m/s to 1 at 30 m/s, and pitch by
        // 0.2 per m/s, from 4 to 8.
        foreach ((float speed, float volume, float pitch) in new[] { (10.0f, 0.0f, 4.0f), (20.0f, 0.5f, 6.0f), (30.0f, 1.0f, 8.0f) })
        {
            prop.rigid.linearVelocity = new Vector3(speed, 0.0f, 0.0f);
            Step();
            AudioSource source = prop.GetComponent<AudioSource>();
            Assert.Equal(volume, source.volume, 0.001f);
            Assert.Equal(pitch, source.pitch, 0.001f);
        }
    }

    [Fact]
    public void PitchIsClampedByPropSize()
    {
        CL_Prop tiny = Prop(size: 0.001f);
        CL_Prop huge = Prop(size: 100.0f);

        Step();

        // After the launch at 15 m/s, the tiny prop's pitch sits at the upper bound 15 and the
        // huge one's at the lower bound 0.1.
        Assert.Equal(15.0f, tiny.GetComponent<AudioSource>().pitch);
        Assert.Equal(0.1f, huge.GetComponent<AudioSource>().pitch);
    }

    [Fact]
    public void DroppedItemsWhooshButAreNotLaunched()
    {
        Item_Object dropped = new Item().CreateDropObject();

        Step();

        CL_Prop prop = dropped.GetComponent<CL_Prop>();
        Assert.NotNull(prop.GetComponent<DropObjectMark>());
        Assert.NotNull(prop.GetComponent<AudioSource>());
        // 5 m/s rather than 15 means the drop got only the minimum speed, not the launch.
        Assert.Equal(5.0f, prop.rigid.linearVelocity.magnitude, 0.001f);
    }

    [Fact]
    public void PropsThatFlyOutOfSomeLevelsComeBack()
    {
        WorldLoader loader = Add<WorldLoader>();
        foreach ((string name, float x, float size) in new[] { ("M1_Silos_01", 0.0f, 100.0f), ("M3_Delta_Pier_02", 1000.0f, 20.0f), ("M2_Office_01", -1000.0f, 20.0f) })
        {
            M_Level level = Add<M_Level>();
            level.levelName = name;
            level.transform.position = new Vector3(x, 0.0f, 0.0f);
            level.localBounds = new Bounds(new Vector3(), new Vector3(size, size, size));
            loader.currentBranch.levelTracker.Add(new WorldLoader.LevelInfo { level = level });
        }

        CL_Prop[] props = { Prop(), Prop(), Prop(), Prop() };
        Step();
        Place(props[0], 1015.0f, 10.0f);
        Place(props[1], 1050.0f, 10.0f);
        Place(props[2], 1050.0f, -10.0f);
        Place(props[3], -1050.0f, -10.0f);

        Step(9);

        // The Pier level spans 990 to 1010. A prop 5 m past its edge keeps 10 m/s, and props 40 m
        // past are turned back at 25 m/s whichever way they moved. A prop 40 m past the Office
        // level keeps its speed.
        Assert.Equal(new[] { 10.0f, -25.0f, -25.0f, -10.0f }, props.Select(prop => MathF.Round(prop.rigid.linearVelocity.x, 3)));

        // With the loader disabled, the same out-of-bounds prop is no longer sent back.
        loader.enabled = false;
        Place(props[1], 1050.0f, 10.0f);
        Step(9);

        Assert.Equal(10.0f, props[1].rigid.linearVelocity.x);
    }

    [Fact]
    public void FarPropsKeepUpdating()
    {
        CL_Prop prop = Prop();
        // 500 m along x is far past the 50 m Manhattan cut-off in TickUpdate, so a count of 1
        // shows that early return no longer applies.
        prop.transform.position = player.transform.position + new Vector3(500.0f, 0.0f, 0.0f);

        prop.TickUpdate(player);

        Assert.Equal(1, prop.ticks);
    }

    [Fact]
    public void FastPropsHurtThePlayer()
    {
        Rigidbody rigid = Hit(8.0f);

        Assert.Equal(98.0f, player.health, 0.001f);
        Assert.Equal("bloodbug", player.lastDamage.type);
        Assert.False(player.hanging);
        Assert.Equal(0.2f, CL_CameraControl.shakeAmount, 0.001f);
        // An 8 m/s body against a still player costs 2 health as bloodbug damage, is slowed to 2
        // m/s and pushes the player 2 along its path.
        Assert.Equal(2.0f, rigid.linearVelocity.x, 0.001f);
        Assert.Equal(2.0f, player.forces.x, 0.001f);
    }

    [Fact]
    public void HitsAreSoftenedCappedAndLiftAGroundedPlayer()
    {
        Hit(8.0f, playerSpeed: 4.0f);
        // The same 8 m/s against a player moving 4 m/s the same way costs only 1.
        Assert.Equal(99.0f, player.health, 0.001f);

        Hit(3.0f);
        // 3 m/s neither hurts nor unhooks.
        Assert.Equal((100.0f, true), (player.health, player.hanging));

        Hit(40.0f);
        // 40 m/s still costs only 3.
        Assert.Equal(97.0f, player.health, 0.001f);

        Hit(8.0f, grounded: true);
        // A grounded player also gets a 1.0 upward push.
        Assert.Equal(1.0f, player.forces.y);
    }

    [Fact]
    public void TheSameBodyHurtsOnceUntilHalfASecondHasPassed()
    {
        Rigidbody rigid = Hit(8.0f);
        ControllerColliderHit hit = new ControllerColliderHit { rigidbody = rigid };
        rigid.linearVelocity = new Vector3(8.0f, 0.0f, 0.0f);

        // At 0.02 s per fixed step, 20 steps make 0.4 s, short of half a second, so the repeat hit
        // does nothing; 30 steps make 0.6 s.
        Step(20);
        player.OnControllerColliderHit(hit);
        Assert.Equal(98.0f, player.health, 0.001f);

        Step(10);
        player.OnControllerColliderHit(hit);
        Assert.Equal(96.0f, player.health, 0.001f);
    }
}
