/*
 * Reapplies caps of 30 on linear and angular speed every physics step.
 */
using UnityEngine;

namespace Climbmageddon;

public class VelocityLimiter : MonoBehaviour
{
    public Rigidbody rigid;
    
    private void FixedUpdate()
    {
        rigid.maxLinearVelocity = 30.0f;
        rigid.maxAngularVelocity = 30.0f;
    }
}
