// Part of the Unity engine stand-in: Camera, 2D colliders and raycast, SpriteRenderer, Animator, TextMesh.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        public bool orthographic { get; set; } = true;

        /// <summary>
        /// This stub returns the first enabled Camera on any active object and ignores tags, while
        /// Unity returns the camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var g in Engine.all.ToArray())
                    if (!g.dead && g.activeInHierarchy)
                        foreach (var c in g.comps) if (c is Camera cam && cam.enabled) return cam;
                return null;
            }
        }

        // Orthographic: the screen's height spans twice orthographicSize around the camera's position.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Rotation and the orthographic flag are not read, so this is always a flat
            // orthographic mapping; Unity projects in perspective when orthographic is false.
            float unit = orthographicSize * 2 / Screen.height;
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class BoxCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        // The first enabled collider on an active object whose box holds the origin.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            // Direction, distance, rotation and collider offset are ignored here, so this only
            // tests a point against axis-aligned boxes; Unity casts a ray along the direction.
            foreach (var g in Engine.all.ToArray())
                if (!g.dead && g.activeInHierarchy)
                    foreach (var c in g.comps)
                        if (c is Collider2D col && col.enabled)
                        {
                            Vector3 p = c.transform.position, s = c.transform.lossyScale;
                            float hx = Mathf.Abs(col.size.x * s.x) / 2, hy = Mathf.Abs(col.size.y * s.y) / 2;
                            if (Mathf.Abs(origin.x - p.x) <= hx && Mathf.Abs(origin.y - p.y) <= hy) return new RaycastHit2D { collider = col };
                        }
            return default;
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Animator : Behaviour
    {
        internal string state;
        public void Play(string stateName) => state = stateName;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
