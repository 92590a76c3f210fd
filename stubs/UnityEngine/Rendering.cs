// Stand-in for the Unity engine: camera, renderers, meshes, materials, textures, particles and resources,
// kept as readable state only: nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5;

        public static Camera main
        {
            get
            {
                // Gives the first camera that is not destroyed, enabled or not and with no tag
                // check, where Unity gives the first enabled camera tagged MainCamera.
                foreach (var c in Engine.components)
                    if (c is Camera camera && !c.destroyed) return camera;
                return null;
            }
        }

        float Scale { get { return 2 * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Maps orthographically even when orthographic is false and ignores the camera's
            // rotation, where Unity projects in perspective for a perspective camera.
            Vector3 p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * Scale, p.y + (position.y - Screen.height / 2f) * Scale, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3((position.x - p.x) / Scale + Screen.width / 2f, (position.y - p.y) / Scale + Screen.height / 2f, position.z - p.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] Material _material;

        // The renderer's own copy of its material.
        public Material material
        {
            get
            {
                if (_material is null && !(sharedMaterial is null)) _material = new Material(sharedMaterial);
                return _material;
            }
            set { _material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class Sprite : Object
    {
    }

    public class MeshFilter : Component
    {
        [NonSerialized] Mesh _mesh;

        public Mesh mesh
        {
            get { return _mesh ?? (_mesh = new Mesh()); }
            set { _mesh = value; }
        }
    }

    public enum MeshTopology
    {
        Triangles
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Color32[] colors32;
        public int[] indices;

        /// <summary>
        /// Topology and submesh are ignored and one index list is kept, where Unity keeps indices
        /// for each submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { this.indices = indices; }

        // Hands the mesh to the graphics card; nothing is drawn here.
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public class Material : Object
    {
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        public Vector2 mainTextureOffset;

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            floats = new Dictionary<string, float>(source.floats);
            mainTextureOffset = source.mainTextureOffset;
        }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out var t) ? t : null; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var f) ? f : 0; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class ParticleSystem : Component
    {
        float rate;

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct EmissionModule
        {
            ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public float rateOverTime { get { return system.rate; } set { system.rate = value; } }
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    // Loads from the Resources folder of the build output the file whose path, less its last extension, is the path asked.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(root)) return null;
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                if (Path.ChangeExtension(relative, null) != path) continue;
                Object asset;
                if (Path.GetExtension(file).ToLowerInvariant() == ".png")
                    asset = new Texture2D();
                else
                    asset = new TextAsset { bytes = File.ReadAllBytes(file) };
                asset.name = Path.GetFileNameWithoutExtension(relative);
                if (asset is T found) return found;
            }
            return null;
        }
    }
}
