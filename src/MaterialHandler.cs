/*
 * Switches renderers between their starting materials and replacement sets, grouped by integer id.
 * Each serialized entry saves a copy of its renderer's materials in Start. ChangeMaterial and
 * ResetMaterial act on every entry whose Id matches, so several renderers can share one id, and
 * ResetAll restores them all. An id with no entry does nothing.
 */
using System;
using UnityEngine;

namespace Obbenor.Game
{
    namespace Unity
    {
        public class MaterialHandler : MonoBehaviour
        {
            [Serializable]
            public class MaterialContent
            {
                private Material[] originalMaterials;
                public Material[] Materials;
                public Renderer Renderer;
                public int Id;

                public void Init()
                {
                    // Reading Renderer.materials returns this renderer's own material instances,
                    // and a reset restores those.
                    originalMaterials = Renderer.materials;
                }

                public void ChangeMaterial()
                {
                    // The whole array is replaced, so the replacement set also decides how many
                    // material slots the renderer has.
                    Renderer.materials = Materials;
                }

                public void ResetMaterial()
                {
                    Renderer.materials = originalMaterials;
                }
            }

            public MaterialContent[] Materials;

            void Start()
            {
                for (int i = 0; i < Materials.Length; i++)
                {
                    Materials[i].Init();
                }
            }

            public void ChangeMaterial(int id)
            {
                for (int i = 0; i < Materials.Length; i++)
                {
                    if (Materials[i].Id == id)
                    {
                        Materials[i].ChangeMaterial();
                    }
                }
            }

            public void ResetMaterial(int id)
            {
                for (int i = 0; i < Materials.Length; i++)
                {
                    if (Materials[i].Id == id)
                    {
                        Materials[i].ResetMaterial();
                    }
                }
            }

            public void ResetAll()
            {
                for (int i = 0; i < Materials.Length; i++)
                {
                    Materials[i].ResetMaterial();
                }
            }
        }
    }
}
