/*
 * Keeps one instantiated copy for each source Unity object, pairing sources and copies by their
 * position in two parallel lists. On top of this it builds a texture recolourer that maps each
 * pixel's red, green and blue channels onto three given colours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandaVel
{
    internal class CoppiedObjectCollection<T> where T : UnityEngine.Object
    {

        List<T> TexturesRemappedSource = new List<T>();
        List<T> TexturesRemapped = new List<T>();

        protected virtual T Instantiate()
        {
            Debug.LogError("This must be overriden");
            return null;
        }
        /// <summary>
        /// Linear search; returns null when the source has no copy yet.
        /// </summary>
        protected T GetCopy(T source)
        {
            if (TexturesRemappedSource.Contains(source))
            {
                int index = TexturesRemappedSource.IndexOf(source);
                return TexturesRemapped[index];
            }

            return null;
        }
        protected T AssureCopy(T source)
        {
            T Destination = GetCopy(source);

            if (!Destination)
            {
                Destination = UnityEngine.Object.Instantiate(source) as T;
                TexturesRemappedSource.Add(source);
                TexturesRemapped.Add(Destination);
            }

            return Destination;
        }
    }
    internal class RGBTextureRemapper : CoppiedObjectCollection<Texture2D>
    {
        /// <summary>
        /// Colours are applied only when the copy is first made; once a source has a copy, later
        /// calls return it unchanged whatever colours are passed.
        /// </summary>
        public Texture2D Assure(Texture2D source, Color c1, Color c2, Color c3)
        {

            Texture2D Destination = GetCopy(source);

            if (Destination)
            {
                return Destination;
            }
            Destination = AssureCopy(source);

            Color[] pixels = source.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color pix = pixels[i];
                // Each channel weights one colour: a pixel (1, 0, 0.5) becomes c1 + 0.5 × c3, with
                // the source alpha kept. GetPixels requires a readable source texture.
                pixels[i] = (c1 * pix.r) + (c2 * pix.g) + (c3 * pix.b);
                pixels[i].a = pix.a;
            }
            Destination.SetPixels(pixels);
            Destination.Apply();
            Destination.Compress(true);
            Destination.filterMode = FilterMode.Trilinear;



            return Destination;
        }
    }
}
