// Stand-in for the Unity engine's maths: Rect, Plane.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>2D rectangle from its corner (x, y) and its size.</summary>
    [Serializable, JsonObject(MemberSerialization.Fields)]
    public partial struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    /// <summary>A plane through a point; only its unit normal is held (nothing asks for more).</summary>
    public partial struct Plane
    {
        private Vector3 _normal;

        /// <summary>Plane through <paramref name="inPoint"/> facing <paramref name="inNormal"/>.</summary>
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
        }

        public Vector3 normal => _normal;
    }
}
