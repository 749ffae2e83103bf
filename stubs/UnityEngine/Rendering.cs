// Stand-in for the game engine: materials, renderers, cameras, 3D text and canvases (state only; nothing is drawn).
namespace UnityEngine
{
    // A plain class, so a copied object gets its own material, as the engine gives each renderer its own instance.
    public class Material
    {
        public Texture mainTexture;
        public Color color = Color.white;
    }

    public class Renderer : Behaviour
    {
        Material m_material;
        public bool useLightProbes = true;
        public Material material { get => m_material ??= new Material(); set => m_material = value; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { public float time = 5f; }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineHost.SceneObjects)
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    foreach (Camera c in go.GetComponents<Camera>())
                        if (c.enabled) return c;
                }
                return null;
            }
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Canvas : Behaviour { public float scaleFactor = 1f; }
}
