// Stand-in for UnityEngine's physics as far as the mod asks it: colliders found by overlap, bodies, layers.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // a point collider; shapes widen it
        public virtual Vector3 ClosestPoint(Vector3 position) => transform.position;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;

        /// <summary>
        /// Treats the capsule as a sphere of radius times the x scale around the transform,
        /// ignoring height, centre and direction, unlike Unity, which measures to the whole
        /// capsule.
        /// </summary>
        public override Vector3 ClosestPoint(Vector3 position)
        {
            var away = position - transform.position;
            float reach = radius * transform.lossyScale.x;
            return away.magnitude <= reach ? position : transform.position + away.normalized * reach;
        }
    }

    // moved by its velocity at every frame's physics step
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public static class LayerMask
    {
        static readonly string[] Layers = { "Default", "item", "character", "piece" };
        public static int NameToLayer(string name) => Array.IndexOf(Layers, name);
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (var name in names)
                if (NameToLayer(name) >= 0) mask |= 1 << NameToLayer(name);
            return mask;
        }
    }

    public static class Physics
    {
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int found = 0;
            foreach (var component in Frames.Live)
            {
                if (found == results.Length) break;
                if (component is Collider c && c.enabled && !c.m_destroyed && c.gameObject.activeInHierarchy
                    && (layerMask & (1 << c.gameObject.layer)) != 0
                    && Vector3.Distance(c.ClosestPoint(position), position) <= radius)
                    results[found++] = c;
            }
            return found;
        }
    }
}
