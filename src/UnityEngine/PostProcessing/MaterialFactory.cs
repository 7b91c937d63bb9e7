/*
 * Caches one material per shader name so repeated post-processing lookups share an instance, and
 * Dispose destroys them all.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        private Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            // The material is created only on the first request for a name. Later calls return the
            // same instance, so a change made by one caller is seen by all.
            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                // Unknown shader names throw an exception instead of returning null.
                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                // The name keeps the text after the last slash: "Hidden/Post FX/Bloom" gives
                // "PostFX - Bloom". Without a slash, LastIndexOf returns -1 and the whole name is
                // used. DontSave keeps the material out of saved scenes, so it must be destroyed
                // explicitly.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            foreach (var mat in m_Materials.Values)
                GraphicsUtils.Destroy(mat);

            // Clearing the cache lets Get create fresh materials if the factory is used again
            // after Dispose.
            m_Materials.Clear();
        }
    }
}
