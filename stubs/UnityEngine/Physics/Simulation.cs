// Engine stand-in: the plain physics step run after each FixedUpdate. Bodies that are not
// kinematic fall with gravity and move by their velocity, slowed by their drag; a spring joint
// pulls its connected body toward it; a collider that comes to overlap
// another (by bounds, at least one of them on a body) sends OnTriggerEnter or OnCollisionEnter
// once, and a falling body resting on a solid collider is held on top of it.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    internal static class Simulation
    {
        private static readonly HashSet<long> _touching = new HashSet<long>();

        internal static void Reset()
        {
            _touching.Clear();
        }

        internal static void Step(float dt)
        {
            List<Collider> colliders = new List<Collider>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                // A spring joint pulls its connected body toward it, by its spring times the distance.
                foreach (SpringJoint joint in go.GetComponents<SpringJoint>())
                {
                    if (joint.connectedBody != null)
                    {
                        joint.connectedBody.AddForce((joint.transform.position - joint.connectedBody.position) * joint.spring);
                    }
                }
                foreach (Rigidbody body in go.GetComponents<Rigidbody>())
                {
                    Move(body, dt);
                }
                foreach (Collider collider in go.GetComponents<Collider>())
                {
                    if (collider.IsLive)
                    {
                        colliders.Add(collider);
                    }
                }
            }
            HashSet<long> touching = new HashSet<long>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    Rigidbody bodyA = a.attachedRigidbody;
                    Rigidbody bodyB = b.attachedRigidbody;
                    if ((bodyA == null && bodyB == null) || bodyA == bodyB || !Overlap(a.bounds, b.bounds))
                    {
                        continue;
                    }
                    long pair = ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
                    touching.Add(pair);
                    bool entered = !_touching.Contains(pair);
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (entered)
                        {
                            Contacts.Trigger(a.isTrigger ? a : b, a.isTrigger ? b : a);
                        }
                        continue;
                    }
                    if (entered)
                    {
                        Vector3 relative = (bodyA != null ? bodyA.velocity : Vector3.zero) - (bodyB != null ? bodyB.velocity : Vector3.zero);
                        Contacts.Collide(a, b, b.ClosestPointOnBounds(a.bounds.center), relative);
                    }
                    Rest(a, b);
                    Rest(b, a);
                }
            }
            _touching.Clear();
            _touching.UnionWith(touching);
        }

        private static void Move(Rigidbody body, float dt)
        {
            if (body.isKinematic)
            {
                return;
            }
            Vector3 velocity = body.velocity;
            if (body.useGravity)
            {
                velocity += Physics.gravity * dt;
            }
            velocity /= 1f + body.drag * dt;
            if ((body.constraints & RigidbodyConstraints.FreezePositionX) != 0)
            {
                velocity.x = 0f;
            }
            if ((body.constraints & RigidbodyConstraints.FreezePositionY) != 0)
            {
                velocity.y = 0f;
            }
            if ((body.constraints & RigidbodyConstraints.FreezePositionZ) != 0)
            {
                velocity.z = 0f;
            }
            body.velocity = velocity;
            body.transform.position += velocity * dt;
        }

        // A falling body that has sunk into the top of a solid collider is set on top of it.
        private static void Rest(Collider falling, Collider ground)
        {
            Rigidbody body = falling.attachedRigidbody;
            if (body == null || body.isKinematic || body.velocity.y > 0f || ground.attachedRigidbody == body)
            {
                return;
            }
            Bounds a = falling.bounds;
            Bounds b = ground.bounds;
            if (a.center.y < b.max.y)
            {
                return;
            }
            body.transform.position += new Vector3(0f, b.max.y - a.min.y, 0f);
            body.velocity = new Vector3(body.velocity.x, 0f, body.velocity.z);
        }

        private static bool Overlap(Bounds a, Bounds b)
        {
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y && a.min.z <= b.max.z && a.max.z >= b.min.z;
        }
    }
}
