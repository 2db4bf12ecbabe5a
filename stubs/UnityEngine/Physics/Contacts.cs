// Engine stand-in: the contact messages, OnCollisionEnter and OnTriggerEnter, sent by the physics step.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    internal static class Contacts
    {
        /// <summary>Sends OnCollisionEnter to both sides, each told of the other, unless the pair is ignored or a body's detectCollisions is off.</summary>
        internal static void Collide(Collider a, Collider b, Vector3 point, Vector3 relativeVelocity)
        {
            if (!Touchable(a, b))
            {
                return;
            }
            Vector3 normal = (a.bounds.center - b.bounds.center).normalized;
            Send(a, "OnCollisionEnter", new Collision(b, relativeVelocity, new[] { new ContactPoint(point, normal, a, b) }));
            Send(b, "OnCollisionEnter", new Collision(a, relativeVelocity, new[] { new ContactPoint(point, -normal, b, a) }));
        }

        /// <summary>Sends OnTriggerEnter to both sides, each given the other collider, unless the pair is ignored or a body's detectCollisions is off.</summary>
        internal static void Trigger(Collider trigger, Collider other)
        {
            if (!Touchable(trigger, other))
            {
                return;
            }
            Send(trigger, "OnTriggerEnter", other);
            Send(other, "OnTriggerEnter", trigger);
        }

        private static bool Touchable(Collider a, Collider b)
        {
            if (!a || !b || !a.IsLive || !b.IsLive || Physics.GetIgnoreCollision(a, b))
            {
                return false;
            }
            Rigidbody bodyA = a.attachedRigidbody;
            Rigidbody bodyB = b.attachedRigidbody;
            return (bodyA == null || bodyA.detectCollisions) && (bodyB == null || bodyB.detectCollisions);
        }

        // The message goes to the scripts on the collider's object and, when it differs, on its body's object.
        private static void Send(Collider receiver, string message, object argument)
        {
            List<GameObject> targets = new List<GameObject> { receiver.gameObject };
            Rigidbody body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiver.gameObject)
            {
                targets.Add(body.gameObject);
            }
            foreach (GameObject go in targets)
            {
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                {
                    if (mb && mb.gameObject.activeInHierarchy)
                    {
                        Engine.Call(mb, message, argument);
                    }
                }
            }
        }
    }
}
