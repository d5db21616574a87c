// Stands in for UnityEngine's plain components: Camera, Light, colliders, Rigidbody, renderers, MeshFilter, AudioSource,
// AudioListener, Animator and Canvas. They hold their values; nothing is rendered, simulated or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float? _aspect;
        Matrix4x4? _projection;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public float aspect { get { return _aspect ?? (float)Screen.width / Screen.height; } set { _aspect = value; } }

        // the first active object tagged "MainCamera"
        public static Camera main
        {
            get { GameObject go = GameObject.FindWithTag("MainCamera"); return go != null ? go.GetComponent<Camera>() : null; }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_projection.HasValue) return _projection.Value;
                float n = nearClipPlane, f = farClipPlane;
                Matrix4x4 m = new Matrix4x4();
                if (orthographic)
                {
                    m[0, 0] = 1f / (orthographicSize * aspect); m[1, 1] = 1f / orthographicSize;
                    m[2, 2] = -2f / (f - n); m[2, 3] = -(f + n) / (f - n); m[3, 3] = 1f;
                }
                else
                {
                    float c = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
                    m[0, 0] = c / aspect; m[1, 1] = c;
                    m[2, 2] = -(f + n) / (f - n); m[2, 3] = -2f * f * n / (f - n); m[3, 2] = -1f;
                }
                return m;
            }
            set { _projection = value; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(new Vector3(local.x, local.y, -local.z));
            return new Vector3((ndc.x + 1) / 2, (ndc.y + 1) / 2, local.z);
        }

        /// <summary>
        /// Unity's Camera.Render draws the camera's view into its target; here the body is empty
        /// and nothing is drawn.
        /// </summary>
        public void Render() { }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float shadowStrength { get; set; } = 1f;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds
        {
            // This stub ignores the transform's scale, whereas Unity's sphere bounds grow with it.
            get { return new Bounds(transform.localToWorldMatrix.MultiplyPoint3x4(center), Vector3.one * (2 * radius)); }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// The box is not scaled or rotated here, whereas Unity's BoxCollider bounds follow the
        /// transform's scale and rotation.
        /// </summary>
        public override Bounds bounds { get { return new Bounds(transform.localToWorldMatrix.MultiplyPoint3x4(center), size); } }
    }

    public class Collider2D : Behaviour { }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Material material
        {
            // Unity's material getter gives the renderer its own copy of the shared material; this
            // stub hands back the shared one itself.
            get { if (sharedMaterial == null) sharedMaterial = new Material(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Unity's mesh getter gives the filter its own copy of the shared mesh; this stub hands
        /// back the shared mesh.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true here until Stop or Pause, since no clip ever ends; Unity clears it
        /// once a non-looping clip finishes.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    // A store of the animator's parameters (bools and triggers as 1/0). It has no clips and raises no events.
    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, float> parameters = new Dictionary<string, float>();
        float Get(string name) { float v; return parameters.TryGetValue(name, out v) ? v : 0f; }
        public void SetBool(string name, bool value) { parameters[name] = value ? 1 : 0; }
        public bool GetBool(string name) { return Get(name) != 0; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { return (int)Get(name); }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return Get(name); }
        /// <summary>
        /// A trigger stays set here until ResetTrigger, because no transitions run to consume it as
        /// they do in Unity.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = 1; }
        public void ResetTrigger(string name) { parameters[name] = 0; }
    }

    public class Canvas : Behaviour { }
}
