/*
 * Harmony patches that turn loose props, debris and most items into frictionless, bouncy,
 * self-propelled projectiles that hurt the player on contact. The initializer's Awake postfix
 * changes physics settings, colliders, item layers and trash spawner timers across all loaded
 * objects. The prop Start patches give each eligible prop a looping audio source and a
 * PropController, while transpilers stop spawners and denizens from freezing bodies or adding
 * drag. The player patches share rigidbodyTimeouts: player Awake must create it before FixedUpdate
 * counts it down and collision hits read and set it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Climbmageddon;

public class Patches
{
    /// <summary>
    /// The trash spawner timers that have already been sped up.
    /// </summary>
    private static HashSet<UT_RandomTimer> spedUpTrashSpawners = new HashSet<UT_RandomTimer>();

    /// <summary>
    /// Lower the bounce threshold and make loose rigidbodies bouncy.
    /// </summary>
    [HarmonyPatch(typeof(CL_Initializer), nameof(CL_Initializer.Awake))]
    [HarmonyPostfix]
    static void InitializerAwake()
    {
        // Contacts slower than this relative speed stop bouncing, so a low value keeps slow props
        // bouncing.
        Physics.bounceThreshold = 0.1f;

        // One material is shared by every collider chosen below; Maximum bounce combine and
        // Minimum friction combine make this material's values win against whatever it touches.
        PhysicsMaterial material = new PhysicsMaterial
        {
            bounciness = 1.0f,
            bounceCombine = PhysicsMaterialCombine.Maximum,
            dynamicFriction = 0.0f,
            staticFriction = 0.0f,
            frictionCombine = PhysicsMaterialCombine.Minimum
        };
            
        // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so loaded prefabs
        // are changed along with live objects.
        foreach (Rigidbody rigid in Resources.FindObjectsOfTypeAll<Rigidbody>())
        {
            Denizen denizen = rigid.gameObject.GetComponentInParent<Denizen>(true);
            
            // A body qualifies if it sits under a prop, a denizen or a shatter prop; a null
            // denizen passes the "is not DEN_RatKing" test.
            if ((rigid.gameObject.GetComponentInParent<CL_Prop>(true) != null
                || denizen != null
                || rigid.gameObject.GetComponentInParent<UT_ShatterProp>(true) != null)
                && denizen is not DEN_RatKing)
            {
                Item_Object item = rigid.gameObject.GetComponentInParent<Item_Object>(true);

                // Items tagged flashlight, required or crafting, or with persistent pickup
                // listeners, keep their normal physics; CLPropStart uses the same filter.
                if (item == null || (
                        !item.itemData.HasTag("flashlight")
                        && !item.itemData.HasTag("required")
                        && !item.itemData.HasTag("crafting")
                        && item.pickupEvent.GetPersistentEventCount() <= 0))
                {
                    rigid.linearDamping = 0.0f;
                    rigid.angularDamping = 0.0f;

                    // VelocityLimiter writes these caps again on every physics step.
                    rigid.maxLinearVelocity = 30.0f;
                    rigid.maxAngularVelocity = 30.0f;

                    rigid.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

                    foreach (Collider collider in rigid.gameObject.GetComponentsInChildren<Collider>())
                    {
                        collider.sharedMaterial = material;
                    }
                    
                    // The check avoids adding a second limiter if Awake runs again.
                    if (rigid.gameObject.GetComponent<VelocityLimiter>() == null)
                    {
                        rigid.gameObject.AddComponent<VelocityLimiter>().rigid = rigid;
                    }

                    // Only an item that is also part of a denizen other than DEN_SlugGrub keeps
                    // its kinematic flag.
                    if (item == null || denizen == null || denizen is DEN_SlugGrub)
                    {
                        rigid.isKinematic = false;
                    }
                }
            }
        }

        foreach (Item_Object item in Resources.FindObjectsOfTypeAll<Item_Object>())
        {
            // Items on layer 10 are moved to layer 6.
            if (item.gameObject.layer == 10)
            {
                item.gameObject.layer = 6;
            }

            ObjectTagger tags = item.GetComponent<ObjectTagger>();

            // The HasTag check keeps the tag from being added twice.
            if (tags != null && !tags.HasTag("BarnacleBad"))
            {
                tags.AddTag("BarnacleBad");
            }
        }
        
        foreach (UT_RandomTimer trashSpawner in Resources.FindObjectsOfTypeAll<UT_RandomTimer>())
        {
            // Adding to the set guards a repeated Awake against dividing the same timer again.
            if (trashSpawner.transform.name.StartsWith("HAZ_TrashSpawner") && spedUpTrashSpawners.Add(trashSpawner))
            {
                // Both ends of the random range shrink by a factor of five, for example 10–20
                // becomes 2–4.
                trashSpawner.randomMin /= 5.0f;
                trashSpawner.randomMax /= 5.0f;
            }
        }
    }
    
    /// <summary>
    /// Don't make spawned entities kinematic.
    /// </summary>
    [HarmonyPatch(typeof(ENV_RoachTrader.RoachTradeGroup), nameof(ENV_RoachTrader.RoachTradeGroup.Spawn))]
    [HarmonyPatch(typeof(ENV_ArtifactDevice), nameof(ENV_ArtifactDevice.Start))]
    [HarmonyPatch(typeof(DenizenMovement_BasicFlier), nameof(DenizenMovement_BasicFlier.Crawl))]
    [HarmonyPatch(typeof(DEN_Bloodbug), nameof(DEN_Bloodbug.Crawl))]
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> MakeNonKinematic(IEnumerable<CodeInstruction> instructions)
    {
        // Before each isKinematic setter call, the value about to be assigned is popped off the
        // stack and a 0 is pushed in its place. The setter therefore always receives false.
        foreach (CodeInstruction instruction in instructions)
        {
            if (instruction.Calls(AccessTools.PropertySetter(typeof(Rigidbody), nameof(Rigidbody.isKinematic))))
            {
                yield return new CodeInstruction(OpCodes.Pop);
                yield return new CodeInstruction(OpCodes.Ldc_I4_0);
            }
            
            yield return instruction;
        }
    }
    
    /// <summary>
    /// Don't make default props stuck, and quiet down heavy rebar hits.
    /// </summary>
    [HarmonyPatch(typeof(CL_Prop), nameof(CL_Prop.Start))]
    [HarmonyPrefix]
    static void CLPropNoStuck(CL_Prop __instance)
    {
        // This runs before Start's own body, so any stuck handling in Start sees false.
        __instance.stuck = false;

        // The match is case-insensitive, so any prefab ID containing "rebar" counts.
        if (!__instance.entityPrefabID.ToLower().Contains("rebar"))
        {
            return;
        }
        
        foreach (CL_Prop.PropAudioEffect hitSound in __instance.hitSounds)
        {
            if (hitSound.name == "Heavy Hit")
            {
                // Only lowers the volume: a max of 1.0 becomes 0.4, and 0.3 stays 0.3.
                hitSound.maxVolume = Mathf.Min(0.4f, hitSound.maxVolume);
            }
        }
    }
    
    /// <summary>
    /// Make props into WOOSHING projectiles.
    /// </summary>
    [HarmonyPatch(typeof(CL_Prop), nameof(CL_Prop.Start))]
    [HarmonyPostfix]
    static void CLPropStart(ref Rigidbody ___rigid)
    {
        // This won't happen, but better safe than sorry
        if (___rigid == null)
        {
            return;
        }
        
        Denizen denizen = ___rigid.gameObject.GetComponentInParent<Denizen>(true);
        
        // Denizen bodies are skipped, except slug grubs.
        if (denizen != null && denizen is not DEN_SlugGrub)
        {
            return;
        }
        
        Item_Object item = ___rigid.gameObject.GetComponentInParent<Item_Object>(true);

        if (item != null)
        {
            if (item.itemData.HasTag("flashlight")
                || item.itemData.HasTag("required")
                || item.itemData.HasTag("crafting")
                || item.pickupEvent.GetPersistentEventCount() > 0)
            {
                return;
            }
        }
        
        // Without a collider, size defaults to 0.5. Otherwise it is the half-diagonal of the first
        // child collider's world bounds, e.g. extents (0.3, 0.4, 0) give 0.5.
        float itemSize = 0.5f;
        
        Collider collider = ___rigid.GetComponentInChildren<Collider>();
        if (collider != null)
        {
            itemSize = collider.bounds.extents.magnitude;
        }

        // The loop starts silent and PropController raises its volume with speed. With size 0.5,
        // linear rolloff runs from 1 to 4.5 units, and the very high Doppler level exaggerates the
        // pitch shift as props fly past.
        AudioSource source = ___rigid.gameObject.AddComponent<AudioSource>();
        source.clip = Plugin.swoosh;
        source.playOnAwake = true;
        source.loop = true;
        source.spatialBlend = 1.0f;
        source.minDistance = 0.5f + itemSize;
        source.maxDistance = 4.0f + itemSize;
        source.dopplerLevel = 100.0f;
        source.volume = 0.0f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.Play();
        
        // PropController needs all three fields set before its Start and FixedUpdate run.
        PropController controller = ___rigid.gameObject.AddComponent<PropController>();
        controller.source = source;
        controller.rigid = ___rigid;
        controller.size = itemSize;
    }
    
    /// <summary>
    /// Don't let props get Stuck.
    /// </summary>
    [HarmonyPatch(typeof(CL_Prop), nameof(CL_Prop.Stick))]
    [HarmonyPrefix]
    static bool DontStick(CL_Prop __instance)
    {
        // A Harmony prefix returning false skips the original Stick entirely.
        return false;
    }
    
    /// <summary>
    /// Keep props updating regardless of their distance.
    /// </summary>
    [HarmonyPatch(typeof(CL_Prop), nameof(CL_Prop.TickUpdate))]
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> DisablePropDistanceOptimizations(IEnumerable<CodeInstruction> instructions)
    {
        // Each distance returned by GetManhattanDistance is popped and replaced with 0, so
        // TickUpdate treats every prop as being at zero distance.
        foreach (CodeInstruction instruction in instructions)
        {
            yield return instruction;

            if (instruction.Calls(AccessTools.Method(typeof(DarkMachineFunctions), nameof(DarkMachineFunctions.GetManhattanDistance))))
            {
                yield return new CodeInstruction(OpCodes.Pop);
                yield return new CodeInstruction(OpCodes.Ldc_R4, 0.0f);
            }
        }
    }
    
    /// <summary>
    /// Rigidbodies that hit the player recently, mapped to the time left before they can hit again.
    /// It is null until player Awake runs.
    /// </summary>
    private static Dictionary<Rigidbody, float> rigidbodyTimeouts = null;
    
    /// <summary>
    /// Reset the hit timeouts.
    /// </summary>
    [HarmonyPatch(typeof(ENT_Player), nameof(ENT_Player.Awake))]
    [HarmonyPostfix]
    static void InitRigidbodyTimeouts()
    {
        // A new dictionary per player Awake drops timeouts left over from an earlier player.
        rigidbodyTimeouts = new Dictionary<Rigidbody, float>();
    }
    
    /// <summary>
    /// Count down the hit timeouts every physics step.
    /// </summary>
    [HarmonyPatch(typeof(ENT_Player), nameof(ENT_Player.FixedUpdate))]
    [HarmonyPostfix]
    static void ReduceRigidbodyTimeouts()
    {
        // The loop runs over a copied key list so values can be written during iteration; expired
        // keys are removed afterwards.
        List<Rigidbody> toRemove = new List<Rigidbody>();
        
        foreach (Rigidbody rigid in rigidbodyTimeouts.Keys.ToList())
        {
            // With a 0.02 step, a 0.5 timeout lasts 25 physics steps.
            rigidbodyTimeouts[rigid] -= Time.fixedDeltaTime;
            if (rigidbodyTimeouts[rigid] <= 0.0f)
            {
                toRemove.Add(rigid);
            }
        }
        
        foreach (Rigidbody rigid in toRemove)
        {
            rigidbodyTimeouts.Remove(rigid);
        }
    }

    /// <summary>
    /// Apply the ownskis.
    /// </summary>
    [HarmonyPatch(typeof(ENT_Player), nameof(ENT_Player.OnControllerColliderHit))]
    [HarmonyPostfix]
    static void CollisionDamage(ENT_Player __instance, ControllerColliderHit hit)
    {
        if (hit.rigidbody == null)
        {
            return;
        }

        // A body still on timeout cannot hit again, which stops repeated hits on consecutive
        // frames.
        if (rigidbodyTimeouts.ContainsKey(hit.rigidbody))
        {
            return;
        }

        // The smaller of the prop's own velocity and its velocity relative to the player is used.
        // A prop at 10 chasing a player moving 4 the same way counts as 6, but head-on the
        // relative 14 loses to 10.
        Vector3 impact = hit.rigidbody.linearVelocity;
        Vector3 relativeImpact = impact - __instance.GetVelocity();
        
        if (relativeImpact.magnitude < impact.magnitude)
        {
            impact = relativeImpact;
        }
        
        // The player counts as mass 3 in this exchange.
        float totalMass = hit.rigidbody.mass + 3.0f;

        // The impulse scales by the prop's share of the total mass: mass 1 at speed 8 gives 8 ×
        // 1/4 = 2.
        Vector3 impulse = impact * (hit.rigidbody.mass / totalMass);

        if (impulse.magnitude < 1.0f)
        {
            return;
        }

        // Damage equals the impulse magnitude, capped at 3, so the example deals 2.
        float damage = Mathf.Min(3.0f, impulse.magnitude);
        
        // The prop loses velocity by the player's share of the mass; in the example it loses 8 ×
        // 3/4 = 6.
        hit.rigidbody.AddForce(-impact * (3.0f / totalMass), ForceMode.VelocityChange);
        
        __instance.Damage(Damageable.DamageInfo.CreateDamageInfo(damage, "bloodbug"));
        __instance.DropHang(0.1f, 1.0f, false, "drop", true);
        // The shake scales with damage, so 2 damage gives 0.2.
        CL_CameraControl.Shake.Invoke(damage / 10.0f);

        // A grounded player needs at least 1 upward impulse to be knocked off the ground.
        if (__instance.IsGrounded(false) && impulse.y < 1.0f)
        {
            impulse = new Vector3(impulse.x, 1.0f, impulse.z);
        }

        __instance.AddForce(impulse, "projectile");
        
        rigidbodyTimeouts[hit.rigidbody] = 0.5f;
    }
    
    /// <summary>
    /// Keep denizen rigidbodies free of drag.
    /// </summary>
    [HarmonyPatch(typeof(DEN_Phage), nameof(DEN_Phage.LateUpdate))]
    [HarmonyPatch(typeof(DEN_BasicDenizen_Flier), nameof(DEN_BasicDenizen_Flier.Update))]
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> MakeZeroDrag(IEnumerable<CodeInstruction> instructions)
    {
        foreach (CodeInstruction instruction in instructions)
        {
            // Same stack swap as MakeNonKinematic: the damping value is popped and 0 is assigned
            // instead.
            if (instruction.Calls(AccessTools.PropertySetter(typeof(Rigidbody), nameof(Rigidbody.linearDamping))))
            {
                yield return new CodeInstruction(OpCodes.Pop);
                yield return new CodeInstruction(OpCodes.Ldc_R4, 0.0f);
            }
            
            yield return instruction;
        }
    }
    
    /// <summary>
    /// Allow spawning trash and nails.
    /// </summary>
    [HarmonyPatch(typeof(UT_SpawnEntity), nameof(UT_SpawnEntity.Start))]
    [HarmonyPrefix]
    static void SpawnEntityKinematic(UT_SpawnEntity __instance)
    {
        // Spawners whose spawned object is a flashlight item keep forcing kinematic.
        Item_Object item = __instance.spawnObject.GetComponent<Item_Object>();

        if (item != null && item.itemData.HasTag("flashlight"))
        {
            return;
        }
        
        __instance.forceKinematicIfRigidbody = false;
    }
    
    /// <summary>
    /// Allow spawning trash with ID.
    /// </summary>
    [HarmonyPatch(typeof(UT_SpawnEntityByID), nameof(UT_SpawnEntityByID.Start))]
    [HarmonyPrefix]
    static void SpawnEntityByIDKinematic(UT_SpawnEntityByID __instance)
    {
        // Only the exact ID "Item_Flashlight" is exempt.
        if (__instance.idToSpawn == "Item_Flashlight")
        {
            return;
        }
        
        __instance.forceKinematicIfRigidbody = false;
    }

    /// <summary>
    /// Make dropped items have fast-moving layer.
    /// </summary>
    [HarmonyPatch(typeof(Item), nameof(Item.Initialize))]
    [HarmonyPrefix]
    static void ItemMakeCollideable(Item __instance)
    {
        // Set before Initialize's own body runs.
        __instance.customDropLayer = "Interactable";
    }
    
    /// <summary>
    /// Make turrets not get knocked over.
    /// </summary>
    [HarmonyPatch(typeof(DEN_Turret), nameof(DEN_Turret.Start))]
    [HarmonyPrefix]
    static void DeathlessTurrets(DEN_Turret __instance)
    {
        __instance.canKnockOver = false;
    }
    
    [HarmonyPatch(typeof(CL_GameManager), nameof(CL_GameManager.Awake))]
    [HarmonyPostfix]
    static void MakeCheated()
    {
        // Set on every game manager Awake, so every run with these patches counts as cheated.
        CommandConsole.hasCheated = true;
    }
    
    [HarmonyPatch(typeof(Item), nameof(Item.CreateDropObject))]
    [HarmonyPostfix]
    static void ApplyDropObjectMark(ref Item_Object __result)
    {
        // PropController.Start looks for this marker on its own object and skips the launch
        // impulse when it finds it.
        CL_Prop prop = __result.GetComponentInChildren<CL_Prop>();

        if (prop == null)
        {
            return;
        }
        
        prop.gameObject.AddComponent<DropObjectMark>();
    }
}
