/*
 * Drives a timed chest-beating gesture on a character model by overriding arm bones after the
 * animator has run each frame. Play resets the timer and, once per component, looks up the chest
 * and arm bones. LateUpdate then splits the duration into BeatCount equal beats that alternate
 * left and right. On each beat it bends the active arm toward a goal ahead of the chest, pulses
 * the chest scale and fires OnBeat at the beat's midpoint. Arm posing is skipped while the sibling
 * HoneyRushAnimator reports IsRushing, and the chest scale is restored when the timer runs out.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace HoneyMod
{
    public class HoneyChestBeatAnimator : MonoBehaviour
    {
        /// <summary>
        /// Static, so shared by every instance; LateUpdate divides the gesture duration by it.
        /// </summary>
        public static int BeatCount = 4;
        public static bool BeatEffect = false;
        public static float ChestPulse = 0.04f;
        /// <summary>
        /// The idle arm is held at ReadyPose weight and the beating arm rises to BeatPose at the
        /// peak of its beat.
        /// </summary>
        public static float ReadyPose = 0.6f;
        public static float BeatPose = 0.9f;

        private CharacterBody body;
        private CharacterDirection direction;
        private HoneyRushAnimator rush;

        private Transform chest;
        private Transform upperL, lowerL, handL, upperR, lowerR, handR;
        /// <summary>
        /// Set on the first FindBones call, so the hierarchy is searched only once even when bones
        /// were not found.
        /// </summary>
        private bool bonesSearched;

        private float timer;
        private float duration;
        private int beatsDone;
        /// <summary>
        /// The pulse multiplies this scale, and the end of a gesture writes it back.
        /// </summary>
        private Vector3 chestBaseScale = Vector3.one;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            direction = GetComponent<CharacterDirection>();
            rush = GetComponent<HoneyRushAnimator>();
        }

        /// <summary>
        /// Starts or restarts the gesture for length seconds; a length of zero or less leaves
        /// LateUpdate idle.
        /// </summary>
        public void Play(float length)
        {
            FindBones();
            duration = length;
            timer = 0f;
            beatsDone = 0;
        }

        /// <summary>
        /// Matches bone names case-insensitively across the whole model, inactive children
        /// included.
        /// </summary>
        private void FindBones()
        {
            if (bonesSearched) return;
            bonesSearched = true;

            ModelLocator locator = GetComponent<ModelLocator>();
            Transform model = locator ? locator.modelTransform : null;
            if (!model) return;

            List<string> names = new List<string>();
            foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
            {
                names.Add(t.name);
                switch (t.name.ToLowerInvariant())
                {
                    case "chest": chest = t; break;
                    case "upper_arm.l": upperL = t; break;
                    case "lower_arm.l": lowerL = t; break;
                    case "hand.l": handL = t; break;
                    case "upper_arm.r": upperR = t; break;
                    case "lower_arm.r": lowerR = t; break;
                    case "hand.r": handR = t; break;
                }
            }
            // A missing lower arm or hand falls back to the first child of the bone above it.
            if (upperL && !lowerL) lowerL = FirstChild(upperL);
            if (lowerL && !handL) handL = FirstChild(lowerL);
            if (upperR && !lowerR) lowerR = FirstChild(upperR);
            if (lowerR && !handR) handR = FirstChild(lowerR);

            if (chest) chestBaseScale = chest.localScale;
            // Without the chest or either upper arm, PoseArm does nothing, so the warning lists
            // every bone name found.
            if (!chest || !upperL || !upperR)
                Debug.LogWarning("[HoneyMod] Kol/gogus kemikleri bulunamadi. Kemikler: " + string.Join(", ", names));
        }

        private static Transform FirstChild(Transform t)
        {
            if (!t || t.childCount <= 0) return null;
            return t.GetChild(0);
        }

        /// <summary>
        /// Runs after animation, so these overrides land on top of the animated pose each frame.
        /// </summary>
        private void LateUpdate()
        {
            if (duration <= 0f) return;

            timer += Time.deltaTime;
            if (timer >= duration)
            {
                duration = 0f;
                if (chest) chest.localScale = chestBaseScale;
                return;
            }

            // Example: duration 2 with BeatCount 4 gives span 0.5; at timer 1.3, beat is 2, phase
            // 0.6, lift is about 0.95 and c about 0.90.
            float span = duration / BeatCount;
            int beat = Mathf.Min(Mathf.FloorToInt(timer / span), BeatCount - 1);
            float phase = (timer - beat * span) / span;
            float lift = Mathf.Sin(phase * Mathf.PI);
            // Squaring the sine gives a 0 to 1 to 0 pulse per beat with soft ends.
            float c = lift * lift;
            // Fades in over the first 0.2 s and out over the last 0.2 s; in gestures shorter than
            // 0.4 s the ramps overlap and blend never reaches 1.
            float blend = Smooth(Mathf.Clamp01(timer / 0.2f)) * Smooth(Mathf.Clamp01((duration - timer) / 0.2f));

            // Even beats use the left arm and odd beats the right, so beat 0 is left.
            bool leftBeat = beat % 2 == 0;
            float wL = blend * (leftBeat ? Mathf.Lerp(ReadyPose, BeatPose, c) : ReadyPose);
            float wR = blend * (!leftBeat ? Mathf.Lerp(ReadyPose, BeatPose, c) : ReadyPose);

            bool free = !rush || !rush.IsRushing;
            Vector3 fwd = Forward();
            if (free)
            {
                PoseArm(upperL, lowerL, handL, wL, -1f, fwd);
                PoseArm(upperR, lowerR, handR, wR, 1f, fwd);
            }
            if (chest) chest.localScale = chestBaseScale * (1f + ChestPulse * c * blend);

            // beatsDone makes OnBeat fire once per beat, on the first frame past its halfway
            // point, where the pulse peaks.
            if (beat >= beatsDone && phase >= 0.5f)
            {
                beatsDone = beat + 1;
                OnBeat(leftBeat ? -1f : 1f, fwd);
            }
        }

        /// <summary>
        /// Returns the flattened facing from CharacterDirection when present, or world forward when
        /// the flattened vector is near zero.
        /// </summary>
        private Vector3 Forward()
        {
            Vector3 v = direction ? direction.forward : transform.forward;
            v.y = 0f;
            return v.sqrMagnitude > 1e-3f ? v.normalized : Vector3.forward;
        }

        /// <summary>
        /// Smoothstep: maps 0 to 0 and 1 to 1 with zero slope at both ends.
        /// </summary>
        private static float Smooth(float t)
        {
            return t * t * (3f - 2f * t);
        }

        /// <summary>
        /// side is -1 for the left arm and +1 for the right. Goals are in world units around the
        /// chest, so the elbow goal is 0.35 ahead, 0.30 out and 0.10 down. Slerp by weight blends
        /// from the animated pose, and weight 0 leaves it untouched.
        /// </summary>
        private void PoseArm(Transform upper, Transform lower, Transform hand, float weight, float side, Vector3 fwd)
        {
            if (!chest || !upper || !lower || weight <= 0f) return;
            // With fwd flat, Cross(up, fwd) points to the character's right, and side -1 mirrors
            // the goals to the left.
            Vector3 right = Vector3.Cross(Vector3.up, fwd).normalized;
            Vector3 elbowGoal = chest.position + fwd * 0.35f + right * side * 0.30f - Vector3.up * 0.10f;
            Vector3 handGoal = chest.position + fwd * 0.15f + right * side * 0.10f;

            // Turns the upper bone so its child, lower, lies along the line toward elbowGoal.
            Vector3 cur = lower.position - upper.position;
            Vector3 tgt = elbowGoal - upper.position;
            // The world-space correction is applied before the current rotation, so weight 1 aims
            // fully and weight 0.5 goes halfway.
            upper.rotation = Quaternion.Slerp(upper.rotation, Quaternion.FromToRotation(cur, tgt) * upper.rotation, weight);

            // The forearm is aimed only when a hand bone exists, since its direction is measured
            // to the hand.
            if (hand)
            {
                Vector3 cur2 = hand.position - lower.position;
                Vector3 tgt2 = handGoal - lower.position;
                lower.rotation = Quaternion.Slerp(lower.rotation, Quaternion.FromToRotation(cur2, tgt2) * lower.rotation, weight);
            }
        }

        /// <summary>
        /// Spawns a small effect ahead of the chest, offset toward the beating arm, without sending
        /// it over the network.
        /// </summary>
        private void OnBeat(float side, Vector3 fwd)
        {
            if (!BeatEffect || !HoneyPlugin.ExplosionEffect || !chest) return;
            Vector3 right = Vector3.Cross(Vector3.up, fwd).normalized;
            Vector3 position = chest.position + fwd * 0.30f + right * side * 0.10f;
            EffectManager.SpawnEffect(HoneyPlugin.ExplosionEffect, new EffectData { origin = position, scale = 0.3f }, false);
        }
    }
}
