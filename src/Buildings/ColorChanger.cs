using System;
using System.Collections.Generic;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Buildings
{
    /// <summary>
    /// Gives a building's meshes one colour picked from a list, through property blocks so the
    /// shared materials stay untouched. The colour is set once, on Start or on the first
    /// Colorize call.
    /// </summary>
    public class ColorChanger : MonoBehaviour
    {
        [SerializeField] private List<Renderer> renderers = new List<Renderer>();
        [SerializeField] private List<Color> colors = new List<Color>();
        [SerializeField] private string shaderColorName = "_BaseColor";

        public bool ChangedMeshColor { get; private set; }

        public Action onColorChanged;

        private void Start()
        {
            if (!ChangedMeshColor)
            {
                Colorize();
            }
        }

        public void Colorize()
        {
            if (ChangedMeshColor)
            {
                return;
            }
            if (colors.Count > 0)
            {
                Color color = colors[Helper.RandomRange(0, colors.Count)];
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                for (int i = 0; i < renderers.Count; i++)
                {
                    if (renderers[i] != null)
                    {
                        renderers[i].GetPropertyBlock(block);
                        block.SetColor(shaderColorName, color);
                        renderers[i].SetPropertyBlock(block);
                    }
                }
            }
            ChangedMeshColor = true;
            onColorChanged?.Invoke();
        }
    }
}
