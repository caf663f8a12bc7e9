using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace HoneyMod
{
    public class HoneyRushAnimator : MonoBehaviour
    {
        /// <summary>
        /// Seconds the pose takes to blend fully in when the rush starts, and out after it stops.
        /// </summary>
        private const float BlendTime = 0.15f;
        /// <summary>
        /// Strides per second; at 2.5 each arm swings forward every 0.4 s.
        /// </summary>
        private const float GallopRate = 2.5f;
        private const float Reach = 0.5f;
        private const float Swing = 0.2f;

        private CharacterDirection direction;
        private Transform upperL, lowerL, handL, upperR, lowerR, handR;
        private bool bonesSearched;
        private float weight;
        private float stride;

        public bool IsRushing { get; private set; }

        private void Awake()
        {
            direction = GetComponent<CharacterDirection>();
        }

        /// <summary>
        /// Only sets the mode; LateUpdate blends the pose toward it, so it never snaps.
        /// </summary>
        public void SetRushing(bool rushing)
        {
            IsRushing = rushing;
            if (rushing) FindArms();
        }

        /// <summary>
        /// The arm bones are read from the model once, by the same names HoneyChestBeatAnimator
        /// uses; a missing forearm or hand is the first child of the bone above it.
        /// </summary>
        private void FindArms()
        {
            if (bonesSearched) return;
            bonesSearched = true;

            ModelLocator locator = GetComponent<ModelLocator>();
            if (!locator || !locator.modelTransform) return;
            Dictionary<string, Transform> byName = new Dictionary<string, Transform>();
            foreach (Transform t in locator.modelTransform.GetComponentsInChildren<Transform>(true))
                byName[t.name.ToLowerInvariant()] = t;

            Transform Named(string key, Transform above)
            {
                if (byName.TryGetValue(key, out Transform bone)) return bone;
                return above && above.childCount > 0 ? above.GetChild(0) : null;
            }
            upperL = Named("upper_arm.l", null);
            lowerL = Named("lower_arm.l", upperL);
            handL = Named("hand.l", lowerL);
            upperR = Named("upper_arm.r", null);
            lowerR = Named("lower_arm.r", upperR);
            handR = Named("hand.r", lowerR);
        }

        /// <summary>
        /// Runs after the Animator has written the frame's pose. Weight moves 1 / BlendTime a
        /// second toward 1 while rushing and toward 0 after, so at 0.15 s it is fully in.
        /// </summary>
        private void LateUpdate()
        {
            weight = Mathf.MoveTowards(weight, IsRushing ? 1f : 0f, Time.deltaTime / BlendTime);
            if (weight <= 0f) return;

            stride += Time.deltaTime * GallopRate;
            // The arms swing in turn: when the left is 0.2 ahead, the right is 0.2 back.
            float swing = Mathf.Sin(stride * 2f * Mathf.PI) * Swing;
            Vector3 ahead = direction ? direction.forward : transform.forward;
            ahead.y = 0f;
            ahead = ahead.sqrMagnitude > 1e-3f ? ahead.normalized : Vector3.forward;
            ReachDown(upperL, lowerL, handL, -1f, swing, ahead);
            ReachDown(upperR, lowerR, handR, 1f, -swing, ahead);
        }

        /// <summary>
        /// Points the arm at the ground ahead of its shoulder: Reach (0.5) forward plus the
        /// swing, 1 down and 0.1 out. Each bone turns by weight from the animated pose.
        /// </summary>
        private void ReachDown(Transform upper, Transform lower, Transform hand, float side, float swing, Vector3 ahead)
        {
            if (!upper || !lower) return;
            Vector3 outward = Vector3.Cross(Vector3.up, ahead).normalized * side;
            Vector3 ground = upper.position + ahead * (Reach + swing) + outward * 0.1f - Vector3.up;
            Turn(upper, lower.position, ground);
            if (hand) Turn(lower, hand.position, ground);
        }

        private void Turn(Transform bone, Vector3 tip, Vector3 goal)
        {
            Quaternion toGoal = Quaternion.FromToRotation(tip - bone.position, goal - bone.position);
            bone.rotation = Quaternion.Slerp(bone.rotation, toGoal * bone.rotation, weight);
        }
    }
}
