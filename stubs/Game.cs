// Stand-in for the game's classes, which can't run here: the types and members the plug-in names, written from its calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CL_Initializer : MonoBehaviour
{
    public void Awake()
    {
    }
}

public class CL_GameManager : MonoBehaviour
{
    public void Awake()
    {
    }
}

public static class CommandConsole
{
    public static bool hasCheated;
}

public class Denizen : MonoBehaviour
{
}

public class DEN_RatKing : Denizen
{
}

public class DEN_SlugGrub : Denizen
{
}

public class DEN_Bloodbug : Denizen
{
    public void Crawl()
    {
        GetComponent<Rigidbody>().isKinematic = true;
    }
}

public class DEN_Phage : Denizen
{
    public void LateUpdate()
    {
        GetComponent<Rigidbody>().linearDamping = 1.0f;
    }
}

public class DEN_BasicDenizen_Flier : Denizen
{
    public void Update()
    {
        GetComponent<Rigidbody>().linearDamping = 1.0f;
    }
}

public class DEN_Turret : Denizen
{
    public bool canKnockOver = true;

    public void Start()
    {
    }
}

public class DenizenMovement_BasicFlier : MonoBehaviour
{
    public void Crawl()
    {
        GetComponent<Rigidbody>().isKinematic = true;
    }
}

public class ENV_ArtifactDevice : MonoBehaviour
{
    public void Start()
    {
        GetComponent<Rigidbody>().isKinematic = true;
    }
}

public class ENV_RoachTrader : MonoBehaviour
{
    public class RoachTradeGroup
    {
        public void Spawn(Rigidbody roach)
        {
            roach.isKinematic = true;
        }
    }
}

public class UT_ShatterProp : MonoBehaviour
{
}

public class UT_RandomTimer : MonoBehaviour
{
    public float randomMin;
    public float randomMax;
}

public class UT_SpawnEntity : MonoBehaviour
{
    public GameObject spawnObject;
    public bool forceKinematicIfRigidbody = true;

    public void Start()
    {
        Rigidbody body = spawnObject.GetComponent<Rigidbody>();
        if (forceKinematicIfRigidbody && body != null)
        {
            body.isKinematic = true;
        }
    }
}

public class UT_SpawnEntityByID : MonoBehaviour
{
    public string idToSpawn;
    public bool forceKinematicIfRigidbody = true;

    public void Start()
    {
        GameObject entity = new GameObject(idToSpawn);
        entity.transform.parent = transform;
        entity.AddComponent<Rigidbody>().isKinematic = forceKinematicIfRigidbody;
    }
}

public class ObjectTagger : MonoBehaviour
{
    public List<string> tags = new List<string>();

    public bool HasTag(string tag) => tags.Contains(tag);

    public void AddTag(string tag) => tags.Add(tag);
}

public class Item
{
    public List<string> tags = new List<string>();
    public string customDropLayer;

    public bool HasTag(string tag) => tags.Contains(tag);

    public void Initialize()
    {
    }

    public Item_Object CreateDropObject()
    {
        GameObject dropped = new GameObject("Dropped Item");
        Item_Object itemObject = dropped.AddComponent<Item_Object>();
        itemObject.itemData = this;
        dropped.AddComponent<Rigidbody>();
        dropped.AddComponent<CL_Prop>();
        return itemObject;
    }
}

public class Item_Object : MonoBehaviour
{
    public Item itemData = new Item();
    public UnityEvent pickupEvent = new UnityEvent();
}

public class CL_Prop : MonoBehaviour
{
    public Rigidbody rigid;
    public bool stuck;
    public string entityPrefabID = "";
    public List<PropAudioEffect> hitSounds = new List<PropAudioEffect>();
    public int ticks;

    public void Start()
    {
        rigid = GetComponent<Rigidbody>();
        if (stuck)
        {
            Stick();
        }
    }

    public void Stick()
    {
        rigid.isKinematic = true;
    }

    public void TickUpdate(ENT_Player player)
    {
        if (DarkMachineFunctions.GetManhattanDistance(transform.position, player.transform.position) > 50.0f)
        {
            return;
        }

        ticks++;
    }

    public class PropAudioEffect
    {
        public string name;
        public float maxVolume = 1.0f;
    }
}

public static class DarkMachineFunctions
{
    public static float GetManhattanDistance(Vector3 a, Vector3 b) => Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) + Math.Abs(a.z - b.z);
}

public class Damageable
{
    public class DamageInfo
    {
        public float amount;
        public string type;

        public static DamageInfo CreateDamageInfo(float amount, string type) => new DamageInfo { amount = amount, type = type };
    }
}

public class CL_CameraControl : MonoBehaviour
{
    public static float shakeAmount;
    public static Action<float> Shake = amount => shakeAmount = amount;
}

public class ENT_Player : MonoBehaviour
{
    public float health = 100.0f;
    public Damageable.DamageInfo lastDamage;
    public bool hanging;
    public bool grounded;
    public Vector3 velocity;
    public Vector3 forces;

    public void Awake()
    {
    }

    public void FixedUpdate()
    {
    }

    public void OnControllerColliderHit(ControllerColliderHit hit)
    {
    }

    public Vector3 GetVelocity() => velocity;

    public bool IsGrounded(bool strict) => grounded;

    public void Damage(Damageable.DamageInfo info)
    {
        health -= info.amount;
        lastDamage = info;
    }

    public void DropHang(float cooldown, float speed, bool playSound, string reason, bool force) => hanging = false;

    public void AddForce(Vector3 force, string source) => forces += force;
}

public class WorldLoader : MonoBehaviour
{
    public static WorldLoader instance;
    public Branch currentBranch = new Branch();

    private void Awake()
    {
        instance = this;
    }

    public Branch GetCurrentBranch() => currentBranch;

    public static LevelInfo GetClosestLevelToPosition(Vector3 position) =>
        instance.currentBranch.levelTracker.OrderBy(info => (info.GetLevel().transform.position - position).magnitude).First();

    public class Branch
    {
        public List<LevelInfo> levelTracker = new List<LevelInfo>();
    }

    public class LevelInfo
    {
        public M_Level level;

        public M_Level GetLevel() => level;
    }
}

public class M_Level : MonoBehaviour
{
    public string levelName;
    public Bounds localBounds;

    public Bounds GetLocalBounds() => localBounds;
}
