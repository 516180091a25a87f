/*
 * Caches one Material per shader name: Get builds it on the first request and reuses it
 * afterwards, and Dispose destroys every cached material and empties the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.PostProcessing
{
	public sealed class MaterialFactory : IDisposable
	{
		private Dictionary<string, Material> m_Materials;

		public MaterialFactory()
		{
			this.m_Materials = new Dictionary<string, Material>();
		}

		public Material Get(string shaderName)
		{
			Material material;
			if (!this.m_Materials.TryGetValue(shaderName, out material))
			{
				Shader shader = Shader.Find(shaderName);
				// A missing shader throws instead of caching anything, so a later call with the
				// same name tries Shader.Find again.
				if (shader == null)
				{
					throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));
				}
				// For "Hidden/Post FX/Bloom" the name becomes "PostFX - Bloom"; with no slash,
				// LastIndexOf gives -1, so the whole shader name is kept.
				material = new Material(shader)
				{
					name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
					hideFlags = HideFlags.DontSave
				};
				this.m_Materials.Add(shaderName, material);
			}
			return material;
		}

		public void Dispose()
		{
			foreach (KeyValuePair<string, Material> keyValuePair in this.m_Materials)
			{
				GraphicsUtils.Destroy(keyValuePair.Value);
			}
			// The cache is emptied after destruction, so a later Get builds fresh materials.
			this.m_Materials.Clear();
		}
	}
}
