// Stand-in for UnityEngine (rendering): renderers, materials and property blocks. They keep what is set on them; nothing is drawn. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    // Named shader properties (colours, floats, textures) as set on a material or a property block.
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string name, Color value)
        {
            values[name] = value;
        }

        public Color GetColor(string name)
        {
            return values.TryGetValue(name, out object value) && value is Color color ? color : default(Color);
        }

        public void SetFloat(string name, float value)
        {
            values[name] = value;
        }

        public float GetFloat(string name)
        {
            return values.TryGetValue(name, out object value) && value is float number ? number : 0f;
        }

        public void SetTexture(string name, Texture value)
        {
            values[name] = value;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (KeyValuePair<string, object> pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }
    }

    public class Material : Object
    {
        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();

        /// <summary>
        /// Unity's Material has no parameterless constructor and needs a shader; here a material
        /// can be made empty and never has a shader.
        /// </summary>
        public Material()
        {
        }

        // A copy with the same property values.
        public Material(Material source)
        {
            name = source.name;
            properties.CopyFrom(source.properties);
        }

        // The main colour of the render pipeline's lit shader.
        public Color color
        {
            // Fixed to _BaseColor in this stub; Unity uses the shader's main colour property,
            // which is _Color unless the shader marks another one.
            get { return GetColor("_BaseColor"); }
            set { SetColor("_BaseColor", value); }
        }

        public void SetColor(string name, Color value)
        {
            properties.SetColor(name, value);
        }

        public Color GetColor(string name)
        {
            return properties.GetColor(name);
        }

        public void SetFloat(string name, float value)
        {
            properties.SetFloat(name, value);
        }

        public float GetFloat(string name)
        {
            return properties.GetFloat(name);
        }

        public void SetInt(string name, int value)
        {
            properties.SetFloat(name, value);
        }

        public void SetTexture(string name, Texture value)
        {
            properties.SetTexture(name, value);
        }
    }

    public class Renderer : Component
    {
        private Material[] m_SharedMaterials = new Material[0];
        private bool m_OwnsMaterials;
        private readonly MaterialPropertyBlock m_PropertyBlock = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set
            {
                m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                m_OwnsMaterials = false;
            }
        }

        // The renderer's own materials: on first use copies of the shared ones, used by this renderer only.
        public Material[] materials
        {
            get
            {
                if (!m_OwnsMaterials)
                {
                    for (int i = 0; i < m_SharedMaterials.Length; i++)
                    {
                        if (m_SharedMaterials[i] != null)
                        {
                            m_SharedMaterials[i] = new Material(m_SharedMaterials[i]);
                        }
                    }
                    m_OwnsMaterials = true;
                }
                return (Material[])m_SharedMaterials.Clone();
            }
            set
            {
                m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                m_OwnsMaterials = true;
            }
        }

        public Material material
        {
            get
            {
                Material[] own = materials;
                return own.Length > 0 ? own[0] : null;
            }
            set { materials = new[] { value }; }
        }

        // The block's values are copied, so the caller may change and reuse it afterwards.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_PropertyBlock.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(m_PropertyBlock);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        /// <summary>
        /// Fixed at two positions, with no positionCount to change it as Unity has, so an index
        /// other than 0 or 1 throws IndexOutOfRangeException.
        /// </summary>
        private readonly Vector3[] m_Positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }
    }
}
