/*
 * Drives each projectile prop. It gives the prop a random launch and keeps it moving at least 5
 * units per second, ties swoosh volume and pitch to speed, and periodically reflects it back
 * toward the nearest level when it escapes. Each check only runs in the listed pier and abyss
 * levels. A static counter staggers the bounds checks so instances spread them across physics
 * steps.
 */
using UnityEngine;

namespace Climbmageddon;

/// <summary>
/// Empty marker added to dropped objects so PropController skips their launch.
/// </summary>
public class DropObjectMark : MonoBehaviour {}

public class PropController : MonoBehaviour
{
    public AudioSource source;
    public Rigidbody rigid;
    public float size;

    /// <summary>
    /// Shared by all instances; it only feeds the starting countdown.
    /// </summary>
    static int nthInstance = 0;
    
    const int checkBoundsInterval = 8;

    private int checkBoundsCountdown;
    
    private void Start()
    {
        // Instance 0 checks on its first step and instance 9 starts at 1. After a check the
        // countdown restarts at 8, so checks repeat every 9 steps.
        checkBoundsCountdown = nthInstance % checkBoundsInterval;
        nthInstance++;
        
        // Dropped objects get no extra launch
        if (GetComponent<DropObjectMark>() != null)
        {
            return;
        }
            
        // Launch at 15 units per second in a random direction.
        rigid.AddForce(Random.onUnitSphere * 15.0f, ForceMode.VelocityChange);
    }

    private void FixedUpdate()
    {
        // Nearly still bodies get a random 5-speed velocity, and slower bodies are scaled up to 5
        // along their current direction, so no prop ends a step below 5.
        if (rigid.linearVelocity.magnitude < 0.1f)
        {
            Vector3 newVelocity = Random.onUnitSphere * 5.0f;

            rigid.AddForce(newVelocity - rigid.linearVelocity, ForceMode.VelocityChange);
        }
        else if (rigid.linearVelocity.magnitude < 5.0f)
        {
            Vector3 newVelocity = rigid.linearVelocity.normalized * 5.0f;

            rigid.AddForce(newVelocity - rigid.linearVelocity, ForceMode.VelocityChange);
        }

        // Volume is 0 at speed 10 or less and 1 at 30 or more, so speed 20 gives 0.5. Pitch is (2
        // + 2 × that) / size, clamped to 0.1–15, so size 0.5 at speed 20 gives 6.
        source.volume = Mathf.Clamp01((rigid.linearVelocity.magnitude - 10.0f) / 20.0f);
        source.pitch =
            Mathf.Clamp(
                (2.0f + (Mathf.Clamp01((rigid.linearVelocity.magnitude - 10.0f) / 20.0f) * 2.0f))
                / size, 0.1f, 15.0f);

        if (checkBoundsCountdown <= 0)
        {
            CheckBounds();
            checkBoundsCountdown = checkBoundsInterval;
        }
        else
        {
            checkBoundsCountdown--;
        }
    }

    private void CheckBounds()
    {
        if (WorldLoader.instance == null || !WorldLoader.instance.isActiveAndEnabled)
        {
            return;
        }
        
        // Each tracked level's bounds grow by 20 (10 per side); a body inside any of them is left
        // alone.
        foreach (var info in WorldLoader.instance.GetCurrentBranch().levelTracker)
        {
            M_Level level = info.GetLevel();
            Bounds bounds = new Bounds(level.GetLocalBounds().center, level.GetLocalBounds().size + new Vector3(20.0f, 20.0f, 20.0f));
            
            if (bounds.Contains(level.transform.InverseTransformPoint(rigid.position)))
            {
                return;
            }
        }

        M_Level currentLevel = WorldLoader.GetClosestLevelToPosition(rigid.position).GetLevel();

        // Reflection only happens in these pier and abyss levels; elsewhere escaped props keep
        // flying.
        if (!currentLevel.levelName.StartsWith("M3_Delta_Pier")
            && !currentLevel.levelName.StartsWith("M3_Habitation_Pier")
            && !currentLevel.levelName.StartsWith("M4_Abyss_Transit")
            && !currentLevel.levelName.StartsWith("M4_Abyss_Garden")
            && currentLevel.levelName != "M4_Abyss_Endless_Start_01"
            && currentLevel.levelName != "M4_Abyss_Endless_Breakroom_01")
        {
            return;
        }

        Bounds levelBounds = new Bounds(currentLevel.GetLocalBounds().center, currentLevel.GetLocalBounds().size + new Vector3(20.0f, 20.0f, 20.0f));
        Vector3 localPos = currentLevel.transform.InverseTransformPoint(rigid.position);
        Vector3 localVel = currentLevel.transform.InverseTransformVector(rigid.linearVelocity);

        // Each axis flips only while the body is beyond that side and still moving outward, so a
        // returning body is not turned back.
        if ((localVel.x < 0.0f && localPos.x < levelBounds.min.x) || (localVel.x > 0.0f && localPos.x > levelBounds.max.x))
        {
            localVel = new Vector3(-localVel.x, localVel.y, localVel.z);
        }
        
        if ((localVel.y < 0.0f && localPos.y < levelBounds.min.y) || (localVel.y > 0.0f && localPos.y > levelBounds.max.y))
        {
            localVel = new Vector3(localVel.x, -localVel.y, localVel.z);
        }
        
        if ((localVel.z < 0.0f && localPos.z < levelBounds.min.z) || (localVel.z > 0.0f && localPos.z > levelBounds.max.z))
        {
            localVel = new Vector3(localVel.x, localVel.y, -localVel.z);
        }

        // A reflected body is sped up to at least 25 so it clears the edge.
        if (localVel.magnitude < 25.0f)
        {
            localVel = localVel.normalized * 25.0f;
        }
        
        rigid.linearVelocity = currentLevel.transform.TransformVector(localVel);
    }
}
