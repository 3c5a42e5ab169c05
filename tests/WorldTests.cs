/*
 * Checks what a level initializer and later engine steps do to world objects. Loose bodies of
 * props, denizens and shatter props that are not kept items become bouncy, undamped, capped at 30
 * and non-kinematic. Items move layer and gain a tag, and trash spawners speed up, once however
 * many initializers start. Spawners, spawned entities, denizens, turrets and dropped items are
 * checked against the kinematic, drag and layer settings their own code gives them.
 */
using System.Linq;
using Climbmageddon;
using UnityEngine;
using Xunit;

namespace Tests;

public class WorldTests : GameTest
{
    /// <summary>
    /// Bodies start kinematic with drag 1, so a changed body reads non-kinematic with zero drag,
    /// and a skipped one keeps both.
    /// </summary>
    private static Rigidbody Body(Component owner)
    {
        Rigidbody rigid = Add<Rigidbody>(owner?.transform);
        rigid.isKinematic = true;
        rigid.linearDamping = 1.0f;
        return rigid;
    }

    private static Rigidbody WithBody(Component component) => component.gameObject.AddComponent<Rigidbody>();

    [Fact]
    public void LevelStartMakesLooseBodiesBouncy()
    {
        Rigidbody rigid = Body(Add<CL_Prop>());
        rigid.angularDamping = 1.0f;
        Collider collider = rigid.gameObject.AddComponent<Collider>();
        Collider childCollider = Add<Collider>(rigid.transform);

        Add<CL_Initializer>();
        // A second initializer checks that changes are applied once, shown by the single
        // VelocityLimiter.
        Add<CL_Initializer>();

        PhysicsMaterial material = collider.sharedMaterial;
        Assert.Equal(0.1f, Physics.bounceThreshold);
        Assert.Equal(
            (0.0f, 0.0f, 30.0f, 30.0f, CollisionDetectionMode.ContinuousDynamic),
            (rigid.linearDamping, rigid.angularDamping, rigid.maxLinearVelocity, rigid.maxAngularVelocity, rigid.collisionDetectionMode));
        Assert.Equal(
            (1.0f, PhysicsMaterialCombine.Maximum, 0.0f, 0.0f, PhysicsMaterialCombine.Minimum),
            (material.bounciness, material.bounceCombine, material.dynamicFriction, material.staticFriction, material.frictionCombine));
        Assert.Same(material, childCollider.sharedMaterial);
        Assert.Single(rigid.gameObject.GetComponentsInChildren<VelocityLimiter>());
        Assert.False(rigid.isKinematic);
    }

    [Fact]
    public void LevelStartChangesOnlyBodiesOfPropsDenizensAndShatterPropsThatAreNotKeptItems()
    {
        Rigidbody[] changed = { Body(Add<Denizen>()), Body(Add<UT_ShatterProp>()), AsKeptItem(Body(Add<DEN_SlugGrub>()), "trash") };
        // Each kept tag, and the null entry for a persistent pickup listener, protects a prop; a
        // rat king and a body with no owner are left as well.
        Rigidbody[] untouched = keptTags.Select(tag => AsKeptItem(Body(Add<CL_Prop>()), tag))
            .Append(Body(Add<DEN_RatKing>())).Append(Body(null)).ToArray();
        // A bloodbug that is an item loses its drag but stays kinematic, unlike the slug grub item
        // with the same tag.
        Rigidbody denizenItem = AsKeptItem(Body(Add<DEN_Bloodbug>()), "trash");

        Add<CL_Initializer>();

        Assert.All(changed, rigid => Assert.False(rigid.isKinematic || rigid.linearDamping > 0.0f));
        Assert.All(untouched, rigid => Assert.True(rigid.isKinematic && rigid.linearDamping > 0.0f));
        Assert.Equal(0.0f, denizenItem.linearDamping);
        Assert.True(denizenItem.isKinematic);
    }

    [Fact]
    public void LevelStartMovesItemsToLayerSixAndTagsThemBarnacleBadOnce()
    {
        Item_Object item = Add<Item_Object>();
        item.gameObject.layer = 10;
        ObjectTagger tagger = item.gameObject.AddComponent<ObjectTagger>();
        Item_Object other = Add<Item_Object>();
        other.gameObject.layer = 3;

        Add<CL_Initializer>();
        Add<CL_Initializer>();

        Assert.Equal(6, item.gameObject.layer);
        // Layer 10 goes to 6 while layer 3 stays, so not every item is moved, and two initializers
        // still add the tag once.
        Assert.Equal(3, other.gameObject.layer);
        Assert.Equal(new[] { "BarnacleBad" }, tagger.tags);
    }

    [Fact]
    public void LevelStartMakesTrashSpawnFiveTimesAsOften()
    {
        UT_RandomTimer trash = Add<UT_RandomTimer>();
        trash.gameObject.name = "HAZ_TrashSpawner (2)";
        UT_RandomTimer other = Add<UT_RandomTimer>();
        foreach (UT_RandomTimer timer in new[] { trash, other })
        {
            timer.randomMin = 10.0f;
            timer.randomMax = 20.0f;
        }

        Add<CL_Initializer>();
        Add<CL_Initializer>();

        // Timers named as trash spawners have 10 to 20 divided by five, giving 2 to 4; applied
        // twice it would read 0.4 to 0.8.
        Assert.Equal((2.0f, 4.0f), (trash.randomMin, trash.randomMax));
        Assert.Equal((10.0f, 20.0f), (other.randomMin, other.randomMax));
    }

    [Fact]
    public void SpawnedEntitiesAreNeverMadeKinematic()
    {
        Rigidbody roach = Add<Rigidbody>();
        ENV_ArtifactDevice device = Add<ENV_ArtifactDevice>();
        DenizenMovement_BasicFlier flier = Add<DenizenMovement_BasicFlier>();
        DEN_Bloodbug bloodbug = Add<DEN_Bloodbug>();
        Rigidbody[] bodies = { roach, WithBody(device), WithBody(flier), WithBody(bloodbug) };

        new ENV_RoachTrader.RoachTradeGroup().Spawn(roach);
        Step();
        flier.Crawl();
        bloodbug.Crawl();

        // The Spawn, Start and Crawl methods called here each set isKinematic, so false means that
        // setting no longer takes effect.
        Assert.All(bodies, rigid => Assert.False(rigid.isKinematic));
    }

    [Fact]
    public void SpawnersDoNotForceBodiesKinematic()
    {
        UT_SpawnEntity spawner = Add<UT_SpawnEntity>();
        spawner.spawnObject = new GameObject();
        Rigidbody spawned = WithBody(spawner.spawnObject.transform);
        UT_SpawnEntityByID spawnerByID = Add<UT_SpawnEntityByID>();
        spawnerByID.idToSpawn = "Prop_Can";

        Step();

        // forceKinematicIfRigidbody starts true, so false shows it was cleared, and both spawned
        // bodies stay free.
        Assert.False(spawner.forceKinematicIfRigidbody || spawned.isKinematic);
        Assert.False(spawnerByID.forceKinematicIfRigidbody || spawnerByID.GetComponentInChildren<Rigidbody>().isKinematic);
    }

    [Fact]
    public void SpawnersStillForceFlashlightsKinematic()
    {
        UT_SpawnEntity spawner = Add<UT_SpawnEntity>();
        spawner.spawnObject = new GameObject();
        Rigidbody spawned = AsKeptItem(WithBody(spawner.spawnObject.transform), "flashlight");
        UT_SpawnEntityByID spawnerByID = Add<UT_SpawnEntityByID>();
        spawnerByID.idToSpawn = "Item_Flashlight";

        Step();

        // A flashlight item, or the Item_Flashlight id, is still forced kinematic.
        Assert.True(spawned.isKinematic);
        Assert.True(spawnerByID.GetComponentInChildren<Rigidbody>().isKinematic);
    }

    [Fact]
    public void DenizensKeepZeroDrag()
    {
        Rigidbody[] bodies = { WithBody(Add<DEN_Phage>()), WithBody(Add<DEN_BasicDenizen_Flier>()) };

        Step();

        // Phage's LateUpdate and the flier's Update set drag 1, so 0 shows those settings are
        // undone.
        Assert.All(bodies, rigid => Assert.Equal(0.0f, rigid.linearDamping));
    }

    [Fact]
    public void TurretsCannotBeKnockedOver()
    {
        DEN_Turret turret = Add<DEN_Turret>();

        Step();

        // canKnockOver starts true and Start does nothing to it.
        Assert.False(turret.canKnockOver);
    }

    [Fact]
    public void DroppedItemsUseTheInteractableLayer()
    {
        Item item = new Item();

        item.Initialize();

        // Initialize itself does nothing, so the layer name is set when it is called.
        Assert.Equal("Interactable", item.customDropLayer);
    }

    [Fact]
    public void CapsAreResetEveryPhysicsStep()
    {
        Rigidbody rigid = Body(Add<CL_Prop>());
        Add<CL_Initializer>();
        rigid.maxLinearVelocity = 5.0f;
        rigid.maxAngularVelocity = 5.0f;

        Step();

        // Lowering both caps after the initializer shows they are restored every step, not only at
        // level start.
        Assert.Equal((30.0f, 30.0f), (rigid.maxLinearVelocity, rigid.maxAngularVelocity));
    }
}
