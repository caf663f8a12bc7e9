/*
 * Forces the given renderers off every late update, skipping null or destroyed entries and ones
 * already off.
 */
using RoR2;
using UnityEngine;

namespace HoneyMod
{
    // Orijinal modelin renderer'larini her LateUpdate'te yeniden gizler.
    public class HoneyModelHider : MonoBehaviour
    {
        public Renderer[] Originals;

        void LateUpdate()
        {
            if (Originals == null) return;
            foreach (var r in Originals)
                if (r && !r.forceRenderingOff) r.forceRenderingOff = true;
        }
    }
}
