/*
 * Hides the visual ghost of the projectile this component sits on. On the first LateUpdate after
 * the ProjectileController has a ghost, it disables every enabled renderer and light under that
 * ghost and records them. OnDestroy turns those same ones back on.
 */
using System.Collections.Generic;
using RoR2.Projectile;
using UnityEngine;

namespace HoneyMod
{
    public class HoneyHideGhost : MonoBehaviour
    {
        private ProjectileController controller;
        private bool done;
        private readonly List<Renderer> hiddenRenderers = new List<Renderer>();
        private readonly List<Light> hiddenLights = new List<Light>();

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
        }

        private void LateUpdate()
        {
            // The ghost may not exist yet in Awake, so this polls each frame and then runs once.
            if (done || !controller || !controller.ghost) return;
            done = true;

            foreach (Renderer renderer in controller.ghost.GetComponentsInChildren<Renderer>())
            {
                // Already-disabled parts are not recorded, so OnDestroy leaves them off.
                if (!renderer.enabled) continue;
                renderer.enabled = false;
                hiddenRenderers.Add(renderer);
            }
            foreach (Light light in controller.ghost.GetComponentsInChildren<Light>())
            {
                if (!light.enabled) continue;
                light.enabled = false;
                hiddenLights.Add(light);
            }
        }

        private void OnDestroy()
        {
            foreach (Renderer renderer in hiddenRenderers) if (renderer) renderer.enabled = true;
            foreach (Light light in hiddenLights) if (light) light.enabled = true;
        }
    }
}
