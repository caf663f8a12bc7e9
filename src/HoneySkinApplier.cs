/*
 * Keeps the materials and visible parts of a model in step with its selected skin. Each LateUpdate
 * reads the current skin index, treats an out-of-range value as 0, and calls Apply only when the
 * index changes. Apply walks Parts with the parallel Roles and Groups arrays. It shows or hides
 * each part by its group bits and gives it the cached HoneySkins material for its role.
 */
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;

namespace HoneyMod
{
    public class HoneySkinApplier : MonoBehaviour
    {
        /// <summary>
        /// Parallel arrays: Roles and Groups must be at least as long as Parts.
        /// </summary>
        public Renderer[] Parts;
        public int[] Roles;
        public int[] Groups;

        private ModelSkinController skinController;
        private CharacterModel characterModel;
        /// <summary>
        /// Starts at -1 so the first LateUpdate always applies.
        /// </summary>
        private int applied = -1;

        private static PropertyInfo indexProperty;
        private static FieldInfo indexField;
        /// <summary>
        /// The reflection lookup runs once and its result is shared by all instances.
        /// </summary>
        private static bool indexSearched;

        private void Awake()
        {
            skinController = GetComponentInChildren<ModelSkinController>(true);
            characterModel = GetComponentInChildren<CharacterModel>(true);
        }

        private void LateUpdate()
        {
            int index = ReadSkinIndex();
            if (index < 0 || index >= HoneySkins.Palettes.Length) index = 0;
            if (index != applied) Apply(index);
        }

        private int ReadSkinIndex()
        {
            int index = -1;
            if (skinController)
            {
                if (!indexSearched)
                {
                    indexSearched = true;
                    // Looks for a property, then a field, named currentSkinIndex, public or not.
                    indexProperty = typeof(ModelSkinController).GetProperty("currentSkinIndex",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (indexProperty == null)
                        indexField = typeof(ModelSkinController).GetField("currentSkinIndex",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                }
                try
                {
                    if (indexProperty != null) index = (int)indexProperty.GetValue(skinController);
                    else if (indexField != null) index = (int)indexField.GetValue(skinController);
                }
                catch { index = -1; }
            }

            // Falls back to the body's skin index when no controller value could be read.
            if (index < 0 && characterModel && characterModel.body)
                index = (int)characterModel.body.skinIndex;
            return index;
        }

        public void Apply(int index)
        {
            applied = index;
            if (Parts == null) return;
            int groups = (int)HoneySkins.Palettes[index].Groups;
            for (int i = 0; i < Parts.Length; i++)
            {
                Renderer renderer = Parts[i];
                if (!renderer) continue;
                // Group 0 means always shown; otherwise any bit shared with the palette's Groups
                // shows the part, so a Cape part shows on Monarch but not on Default.
                bool active = Groups[i] == 0 || (Groups[i] & groups) != 0;
                if (renderer.gameObject.activeSelf != active) renderer.gameObject.SetActive(active);
                renderer.sharedMaterial = HoneySkins.GetMaterial(index, (HoneyRole)Roles[i]);
            }
        }
    }
}
