// Stand-in for Unity's physics, kept plain: the ground is flat at y = 0, and a body rolls on its wheel colliders
// along its forward, sped up by their motor torques, slowed by their brakes and turned by their steer angles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        const float Mass = 1000;
        const float WheelBase = 5;

        public Vector3 velocity;
        public Vector3 angularVelocity;
        float speed;

        // Brakes slow the body down to rest, never past it.
        internal void Move(float deltaTime)
        {
            List<WheelCollider> wheels = transform.children.Select(c => c.GetComponent<WheelCollider>()).Where(w => w != null).ToList();
            speed += wheels.Sum(w => w.motorTorque / w.radius) / Mass * deltaTime;
            float slowing = wheels.Sum(w => w.brakeTorque / w.radius) / Mass * deltaTime;
            speed = speed > 0 ? Math.Max(0, speed - slowing) : Math.Min(0, speed + slowing);

            float steer = wheels.Select(w => w.steerAngle).FirstOrDefault(a => a != 0);
            transform.Rotate(0, speed * deltaTime / WheelBase * MathF.Tan(steer * Mathf.Deg2Rad) * Mathf.Rad2Deg, 0);
            velocity = transform.forward * speed;
            transform.position += velocity * deltaTime;
            foreach (WheelCollider wheel in wheels)
            {
                wheel.rpm = speed / (2 * MathF.PI * wheel.radius) * 60;
            }
        }
    }

    public class WheelCollider : Component
    {
        public float radius;
        public float suspensionDistance;
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public float rpm { get; internal set; }
        public WheelFrictionCurve forwardFriction;
        public WheelFrictionCurve sidewaysFriction;
    }

    public struct WheelFrictionCurve
    {
        public float stiffness;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        /// <summary>
        /// Only the ground plane y = 0 is hit here; Unity casts against every collider.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            float distance = origin.y * direction.magnitude / -direction.y;
            hitInfo = new RaycastHit { point = origin + direction * (distance / direction.magnitude) };
            return distance >= 0 && distance <= maxDistance;
        }
    }
}
