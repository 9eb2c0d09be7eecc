// Stand-in for the Unity engine (not the engine): values, input, camera, physics, sound, sprites
// and the other small types that the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float distance = Distance(current, target);
            return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        /// <summary>The max is excluded.</summary>
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        /// <summary>The max is included.</summary>
        public static float Range(float min, float max) => min + random.Next(0x1000001) / (float)0x1000000 * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        /// <summary>
        /// Time.deltaTime is fixed at 0.05 seconds in this stub, unlike Unity, where it is the time
        /// the last frame took.
        /// </summary>
        public static float deltaTime => 0.05f;
    }

    /// <summary>Stand-in: the start sets the pointer and presses the button.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        static bool held;
        internal static bool down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;

        public static void SetMouseButton(bool pressed)
        {
            down = pressed && !held;
            held = pressed;
        }
    }

    /// <summary>Stand-in: an orthographic camera looking along +z at an 800 x 600 screen.</summary>
    public class Camera : Behaviour
    {
        public float pixelsPerUnit = 30;
        /// <summary>
        /// Camera.main here returns whatever Camera is found, unlike Unity, which returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        public Ray ScreenPointToRay(Vector3 position) =>
            new Ray(transform.position + new Vector3((position.x - 400) / pixelsPerUnit, (position.y - 300) / pixelsPerUnit), new Vector3(0, 0, 1));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 d = (position - transform.position) * pixelsPerUnit;
            return new Vector3(d.x + 400, d.y + 300, position.z - transform.position.z);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public class BoxCollider : Component
    {
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>Stand-in: hits the front face of box colliders on the masked layers, for rays along +z.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            foreach (BoxCollider c in Object.FindObjectsOfType<BoxCollider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                Vector3 centre = c.transform.position;
                Vector3 point = new Vector3(ray.origin.x, ray.origin.y, centre.z - c.size.z / 2);
                float distance = point.z - ray.origin.z;
                if (distance >= 0 && distance <= maxDistance && Math.Abs(point.x - centre.x) <= c.size.x / 2 && Math.Abs(point.y - centre.y) <= c.size.y / 2)
                {
                    hitInfo = new RaycastHit { point = point };
                    return true;
                }
            }
            hitInfo = default;
            return false;
        }
    }

    public class Animator : Behaviour
    {
        public string state;
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void Play(string stateName) => state = stateName;
        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Stand-in for the speakers: the names of the sources played.</summary>
        public static readonly List<string> played = new List<string>();

        public void Play()
        {
            if (enabled && gameObject.activeInHierarchy) played.Add(name);
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    /// <summary>Stand-in: a blank placeholder with a name.</summary>
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class CreateAssetMenuAttribute : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }

    public static class Application
    {
        public static bool isPlaying { get; private set; } = true;
        /// <summary>
        /// Quit here only sets isPlaying to false, unlike Unity, where Quit closes a built player
        /// and does not change isPlaying.
        /// </summary>
        public static void Quit() => isPlaying = false;
    }
}
