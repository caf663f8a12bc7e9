using RoR2;
using UnityEngine;

namespace HoneyMod
{
    // Ground Pound'un toz patlamasi: carpma noktasindan blast yaricapina buyuyup solan puf + halka.
    public class HoneyPoundBurst : MonoBehaviour
    {
        /// <summary>
        /// Seconds the puff and ring take to reach the blast radius and fade out; the effect
        /// object lives 0.3 s longer, 0.9 s in all.
        /// </summary>
        public static float Duration = 0.6f;

        private static Material dustMaterial;
        private static Material ringMaterial;

        private Transform puff;
        private Transform ring;
        private Material puffFade;
        private Material ringFade;
        private float radius = 1f;
        private float age;

        /// <summary>
        /// Builds the two shared materials once, with the shader HoneySkins finds; a destroyed
        /// one is built again.
        /// </summary>
        public static void EnsureMaterials()
        {
            if (!dustMaterial)
                dustMaterial = new Material(HoneySkins.GetShader()) { name = "matHoneyPoundDust", color = new Color(0.62f, 0.52f, 0.38f, 0.8f) };
            if (!ringMaterial)
                ringMaterial = new Material(HoneySkins.GetShader()) { name = "matHoneyPoundRing", color = new Color(0.85f, 0.74f, 0.52f, 0.9f) };
        }

        /// <summary>
        /// The radius is EffectData.scale, 8 for Ground Pound. applyScale is off, so nothing else
        /// scales the burst; without data it stays 1.
        /// </summary>
        private void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            if (effect && effect.effectData != null) radius = effect.effectData.scale;
            EnsureMaterials();
            puff = Piece(PrimitiveType.Sphere, dustMaterial, out puffFade);
            ring = Piece(PrimitiveType.Cylinder, ringMaterial, out ringFade);
            Grow(0f);
        }

        /// <summary>
        /// Each burst fades its own copy of a shared material, so two bursts at other ages keep
        /// their own alpha. The collider is removed at once, so the piece never blocks.
        /// </summary>
        private Transform Piece(PrimitiveType type, Material shared, out Material fade)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            Collider col = go.GetComponent<Collider>();
            if (col) DestroyImmediate(col);
            go.transform.SetParent(transform, false);
            fade = new Material(shared);
            go.GetComponent<MeshRenderer>().sharedMaterial = fade;
            return go.transform;
        }

        private void Update()
        {
            age += Time.deltaTime;
            Grow(Mathf.Clamp01(age / Duration));
        }

        /// <summary>
        /// t runs from 0 to 1 over Duration. The ring eases out to the full radius, so at t 0.5 it
        /// has covered 75% of it; the puff spans the same reach at 40% of its height. Both fade
        /// to clear at t 1.
        /// </summary>
        private void Grow(float t)
        {
            float reach = radius * (1f - (1f - t) * (1f - t));
            // The cylinder is 1 across and 2 tall, so x and z are the diameter and y 0.05 is 0.1 thick.
            ring.localScale = new Vector3(reach * 2f, 0.05f, reach * 2f);
            puff.localScale = new Vector3(reach * 2f, reach * 0.8f, reach * 2f);
            puff.localPosition = Vector3.up * (reach * 0.2f);
            Fade(ringFade, ringMaterial, 1f - t);
            Fade(puffFade, dustMaterial, 1f - t);
        }

        private static void Fade(Material fade, Material shared, float left)
        {
            Color color = shared.color;
            color.a *= left;
            fade.color = color;
        }

        private void OnDestroy()
        {
            if (puffFade) Destroy(puffFade);
            if (ringFade) Destroy(ringFade);
        }
    }
}
