/*
 * Value type holding an origin, box extent and sphere radius together.
 */
using Microsoft.Xna.Framework;
using VallaDor.Math;

namespace VallaDor
{
    public struct BoxSphereBounds
    {
        public Vector3 Origin;
        public Vector3 BoxExtent;
        public float SphereRadius;
    }
}
