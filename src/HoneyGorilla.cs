/*
 * Builds a stylized gorilla out of Unity primitive meshes on top of an existing rigged model. It
 * finds bones by name under a root and derives a size unit and a body frame (right, up, forward)
 * from the shoulders, chest and pelvis. It then places spheres, boxes, cylinders, capsules and
 * bars as children of those bones, so they follow the animation. Every primitive goes through
 * MakePart, which appends its renderer, role and group to static lists that Build resets, fills,
 * and finally copies into a HoneySkinApplier on the root. A HoneyModelHider gets the root's
 * renderers as they were before any part was added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HoneyMod
{
    /// <summary>
    /// All working state is static and rebuilt by each Build call, so two builds must not
    /// interleave.
    /// </summary>
    public static class HoneyGorilla
    {
        // Apply: oyun içi modeli + karakter seçim ekranındaki önizlemeyi kurar.
        public static void Apply()
        {
            // Oyun içi
            if (HoneyPlugin.HoneyBody)
            {
                // The model transform is preferred when the body has a ModelLocator that points to
                // one; otherwise the body's own transform is searched for bones.
                var ml = HoneyPlugin.HoneyBody.GetComponent<RoR2.ModelLocator>();
                // The label only appears in warning logs, to tell the two builds apart.
                Build(ml && ml.modelTransform ? ml.modelTransform : HoneyPlugin.HoneyBody.transform, "oyun ici");
            }
            // Karakter seçim ekranı
            if (HoneyPlugin.HoneyDisplay) Build(HoneyPlugin.HoneyDisplay.transform, "karakter secme");
        }

        // --- Kurulan parcalar ve rolleri/gruplari ---
        static List<Renderer> parts;
        /// <summary>
        /// partRoles and partGroups run parallel to parts: index i in each describes the same
        /// primitive.
        /// </summary>
        static List<int> partRoles;
        static List<int> partGroups;
        /// <summary>
        /// Reset to 0 by every Build, so part names are unique only within one model.
        /// </summary>
        static int partCounter;

        // Uygun kemik — olası Blender/Mixamo isimlerini sırayla dener.
        static Transform Bone(Dictionary<string, Transform> bones, params string[] candidates)
        {
            // The first candidate found wins, so order is priority; candidates must be lowercase
            // because Build stores the keys lowercased. Returns null when none match.
            foreach (var name in candidates)
                if (bones.TryGetValue(name, out var t)) return t;
            return null;
        }

        // Iki el kemigi arasi ice oturan bantli zirh kolu.
        static void Gauntlet(Transform lower, Transform hand, Dictionary<string, Transform> bones,
            float U, Vector3 right, Vector3 up, Vector3 fwd, Quaternion bw)
        {
            if (!lower || !hand) return;
            Vector3 a = lower.position, b = hand.position;
            // Sleeve from 30% to 92% of the way from forearm to hand, parented to the forearm,
            // diameter 0.68U.
            CylBetween(lower, Vector3.Lerp(a, b, 0.30f), Vector3.Lerp(a, b, 0.92f), 0.68f * U, HoneyRole.Armor, HoneyGroup.Armor);
            // The band covers 52–60% of the same span and is slightly wider (0.71U against 0.68U),
            // so it shows over the sleeve.
            CylBetween(lower, Vector3.Lerp(a, b, 0.52f), Vector3.Lerp(a, b, 0.60f), 0.71f * U, HoneyRole.Accent, HoneyGroup.Armor);
        }

        // Elipsoid kabugunun yuzeyindeki noktayi (hafif disarida) verir.
        static Vector3 OnShell(Vector3 center, Vector3 semi, Vector3 de, Vector3 right, Vector3 up, Vector3 fwd)
        {
            // s is the ellipsoid norm of de in the right/up/fwd frame; dividing by it puts the
            // point exactly on the shell, and 1.01 lifts it 1% outward. Example: semi (1,1,1), de
            // (2,0,0) gives s 2 and dr (1.01,0,0).
            float s = Mathf.Sqrt(Sq(de.x / semi.x) + Sq(de.y / semi.y) + Sq(de.z / semi.z));
            Vector3 dr = de / s * 1.01f;
            return center + right * dr.x + up * dr.y + fwd * dr.z;
        }

        /// <summary>
        /// Two glow bars sharing p1 form one bent line in the Cracks group, 0.05U thick, with no
        /// twist.
        /// </summary>
        static void Crack(Transform bone, Vector3 p0, Vector3 p1, Vector3 p2, float U)
        {
            Bar(bone, p0, p1, 0.05f * U, HoneyRole.Glow, HoneyGroup.Cracks, 0f);
            Bar(bone, p1, p2, 0.05f * U, HoneyRole.Glow, HoneyGroup.Cracks, 0f);
        }

        // Uzuv catlagi: uzvun on yuzunde iki parcali isik cizgisi.
        static void LimbCrack(Transform from, Transform to, float U, float radius, float side,
            Vector3 right, Vector3 up, Vector3 fwd)
        {
            if (!from || !to) return;
            Vector3 a = from.position, b = to.position;
            Vector3 axis = (b - a).normalized;
            // Uzuv eksenine dik, one bakan yuz.
            Vector3 face = (fwd - Vector3.Dot(fwd, axis) * axis).normalized;
            Vector3 across = Vector3.Cross(axis, face);
            // Point at fraction t along the limb, pushed out to the surface by radius along face,
            // and sideways by off·U.
            Vector3 At(float t, float off) => Vector3.Lerp(a, b, t) + face * radius + across * (off * U);
            // The middle point leans by 0.08U times side, so passing −1 or 1 mirrors the zigzag
            // between left and right limbs.
            Crack(from, At(0.25f, 0f), At(0.45f, 0.08f * side), At(0.68f, -0.02f * side), U);
        }

        static float Sq(float x) => x * x;

        /// <summary>
        /// Order matters: bones, then the frame (U, right, up, fwd, bw), then parts, then
        /// components. If the chest or either upper arm is missing, it logs and returns before
        /// touching the lists or the root. If only the head or legs are missing, it warns and goes
        /// on, and the helpers skip any part whose bone is null.
        /// </summary>
        static void Build(Transform root, string label)
        {
            // 45 derece donuk isikli cubuk + incelen uc parcasi.
            void Crystal(Transform bone, Vector3 dr, Vector3 dir, float length, float thickness)
            {
                // Normalized here, so callers may pass any unnormalized direction.
                dir = dir.normalized;
                Bar(bone, dr, dr + dir * length, thickness, HoneyRole.Glow, HoneyGroup.Ice, 45f);
                // The tip starts at 95% of the length so it overlaps the main bar, reaches 130%,
                // and is 55% as thick.
                Bar(bone, dr + dir * (length * 0.95f), dr + dir * (length * 1.30f), thickness * 0.55f, HoneyRole.Glow, HoneyGroup.Ice, 45f);
            }

            // --- Kemikleri bul ---
            var bones = new Dictionary<string, Transform>();
            // Collects every transform name, duplicates included, only for the warning logs.
            var diag = new List<string>();
            foreach (var tr in root.GetComponentsInChildren<Transform>(true))
            {
                diag.Add(tr.name);
                // Lowercasing makes the lookup case-insensitive; when two transforms share a name,
                // the first one returned by GetComponentsInChildren (inactive ones included) is
                // kept.
                var k = tr.name.ToLowerInvariant();
                if (!bones.ContainsKey(k)) bones[k] = tr;
            }
            Transform chest = Bone(bones, "chest", "upper_chest", "spine.003");
            Transform stomach = Bone(bones, "stomach", "spine", "spine.002");
            Transform pelvis = Bone(bones, "pelvis", "hips", "hip");
            Transform head = Bone(bones, "head");
            Transform Larm = Bone(bones, "upper_arm.l", "upperarm.l");
            // When a named bone is missing, the first child of the bone above is used. FirstChild
            // of null gives null, so a missing upper arm also leaves the forearm and hand null.
            Transform Lfore = Bone(bones, "lower_arm.l", "forearm.l") ?? FirstChild(Larm);
            Transform Lhand = Bone(bones, "hand.l") ?? FirstChild(Lfore);
            Transform Rarm = Bone(bones, "upper_arm.r", "upperarm.r");
            Transform Rfore = Bone(bones, "lower_arm.r", "forearm.r") ?? FirstChild(Rarm);
            Transform Rhand = Bone(bones, "hand.r") ?? FirstChild(Rfore);
            Transform Lleg = Bone(bones, "thigh.l", "upper_leg.l");
            Transform Lcalf = Bone(bones, "calf.l", "shin.l", "lower_leg.l") ?? FirstChild(Lleg);
            Transform Lfoot = Bone(bones, "foot.l") ?? FirstChild(Lcalf);
            Transform Rleg = Bone(bones, "thigh.r", "upper_leg.r");
            Transform Rcalf = Bone(bones, "calf.r", "shin.r", "lower_leg.r") ?? FirstChild(Rleg);
            Transform Rfoot = Bone(bones, "foot.r") ?? FirstChild(Rcalf);

            if (!chest || !Larm || !Rarm)
            {
                Debug.LogWarning("[HoneyMod] Goril modeli kurulamadi (" + label + "). Kemikler: " + string.Join(", ", diag));
                return;
            }
            if (!head || !Lleg || !Rleg)
                Debug.LogWarning("[HoneyMod] Bazi goril parcalari eksik kalacak (" + label + "). Kemikler: " + string.Join(", ", diag));

            // Captured before any part exists, so the hider never receives the new primitives even
            // though they end up under the root.
            var origRenderers = root.GetComponentsInChildren<Renderer>(true);
            parts = new List<Renderer>(); partRoles = new List<int>(); partGroups = new List<int>(); partCounter = 0;

            // U is the shoulder span and scales every size and offset below; coincident shoulders
            // fall back to 0.4.
            float U = Vector3.Distance(Larm.position, Rarm.position); if (U < 0.01f) U = 0.4f;
            Vector3 right = (Rarm.position - Larm.position).normalized;

            // Without a pelvis the thigh midpoint is used, and without thighs a point one unit
            // below the chest.
            Vector3 pelvisPos = pelvis ? pelvis.position
                : (Lleg && Rleg ? (Lleg.position + Rleg.position) * 0.5f : chest.position - Vector3.up);
            Vector3 up = chest.position - pelvisPos;
            // Removes the component of up along right so the axes are perpendicular. Example:
            // chest−pelvis (0.1,1,0) with right (1,0,0) gives up (0,1,0).
            up = (up - Vector3.Dot(up, right) * right).normalized;
            // A spine lying along the shoulder line leaves nothing after projection, and
            // normalized returns zero; world up is used instead.
            if (up.sqrMagnitude < 0.001f) up = Vector3.up;
            // In Unity, right × up gives forward, for example (1,0,0) × (0,1,0) = (0,0,1).
            Vector3 fwd = Vector3.Cross(right, up).normalized;
            // With bw, a primitive's local x, y and z follow right, up and fwd, so each size
            // vector reads as width, height, depth.
            Quaternion bw = Quaternion.LookRotation(fwd, up);

            // --- Govde ---
            Ball(chest, chest.position - up * 0.10f * U, bw, new Vector3(1.75f, 1.5f, 1.3f) * U, HoneyRole.Fur, HoneyGroup.Base);
            // The silver patch sits behind the chest (−fwd) and the skin patch in front, each
            // overlapping the fur ball above.
            Ball(chest, chest.position - fwd * 0.40f * U, bw, new Vector3(1.4f, 1.2f, 0.7f) * U, HoneyRole.Silver, HoneyGroup.Base);
            Ball(chest, chest.position + fwd * 0.5f * U - up * 0.15f * U, bw, new Vector3(1.15f, 0.9f, 0.5f) * U, HoneyRole.Skin, HoneyGroup.Base);
            if (stomach)
                Ball(stomach, stomach.position + fwd * 0.1f * U, bw, new Vector3(1.35f, 1.1f, 1.1f) * U, HoneyRole.Fur, HoneyGroup.Base);
            if (pelvis)
                Ball(pelvis, pelvis.position, bw, new Vector3(1.25f, 0.85f, 0.95f) * U, HoneyRole.Fur, HoneyGroup.Base);

            // Omuzlar
            Ball(Larm, Larm.position + up * 0.05f * U, bw, Vector3.one * 0.8f * U, HoneyRole.Fur, HoneyGroup.Base);
            Ball(Rarm, Rarm.position + up * 0.05f * U, bw, Vector3.one * 0.8f * U, HoneyRole.Fur, HoneyGroup.Base);

            // Kollar
            Limb(Larm, Lfore, 0.62f * U, HoneyRole.Fur, HoneyGroup.Base); Limb(Rarm, Rfore, 0.62f * U, HoneyRole.Fur, HoneyGroup.Base);
            Limb(Lfore, Lhand, 0.58f * U, HoneyRole.Fur, HoneyGroup.Base); Limb(Rfore, Rhand, 0.58f * U, HoneyRole.Fur, HoneyGroup.Base);
            if (Lhand) Ball(Lhand, Lhand.position, bw, Vector3.one * 0.5f * U, HoneyRole.Skin, HoneyGroup.Base);
            if (Rhand) Ball(Rhand, Rhand.position, bw, Vector3.one * 0.5f * U, HoneyRole.Skin, HoneyGroup.Base);

            // Bacaklar + ayaklar
            Limb(Lleg, Lcalf, 0.6f * U, HoneyRole.Fur, HoneyGroup.Base); Limb(Rleg, Rcalf, 0.6f * U, HoneyRole.Fur, HoneyGroup.Base);
            Limb(Lcalf, Lfoot, 0.5f * U, HoneyRole.Fur, HoneyGroup.Base); Limb(Rcalf, Rfoot, 0.5f * U, HoneyRole.Fur, HoneyGroup.Base);
            // Shifted 0.12U forward and longest along fwd (0.65U), so the feet point ahead.
            if (Lfoot) Ball(Lfoot, Lfoot.position + fwd * 0.12f * U, bw, new Vector3(0.45f, 0.30f, 0.65f) * U, HoneyRole.Skin, HoneyGroup.Base);
            if (Rfoot) Ball(Rfoot, Rfoot.position + fwd * 0.12f * U, bw, new Vector3(0.45f, 0.30f, 0.65f) * U, HoneyRole.Skin, HoneyGroup.Base);

            // Kafa
            Vector3 headCenter = head ? head.position + up * 0.30f * U : Vector3.zero;
            if (head)
            {
                // Neck ball on the bone; the skull sits 0.30U higher, with the crest on top,
                // muzzle and brow ahead, and the two eyes ±0.14U to each side.
                Ball(head, head.position, bw, Vector3.one * 0.6f * U, HoneyRole.Fur, HoneyGroup.Base);
                Ball(head, headCenter, bw, new Vector3(0.9f, 0.95f, 0.9f) * U, HoneyRole.Fur, HoneyGroup.Base);
                Ball(head, headCenter + up * 0.38f * U - fwd * 0.08f * U, bw, new Vector3(0.35f, 0.4f, 0.6f) * U, HoneyRole.Fur, HoneyGroup.Base);
                Ball(head, headCenter + fwd * 0.33f * U - up * 0.15f * U, bw, new Vector3(0.62f, 0.48f, 0.42f) * U, HoneyRole.Skin, HoneyGroup.Base);
                Ball(head, headCenter + fwd * 0.38f * U + up * 0.12f * U, bw, new Vector3(0.72f, 0.14f, 0.22f) * U, HoneyRole.Brow, HoneyGroup.Base);
                Ball(head, headCenter + fwd * 0.53f * U - up * 0.08f * U, bw, new Vector3(0.22f, 0.1f, 0.08f) * U, HoneyRole.Brow, HoneyGroup.Base);
                Ball(head, headCenter + fwd * 0.42f * U + up * 0.02f * U - right * 0.14f * U, bw, Vector3.one * 0.09f * U, HoneyRole.Eye, HoneyGroup.Base);
                Ball(head, headCenter + fwd * 0.42f * U + up * 0.02f * U + right * 0.14f * U, bw, Vector3.one * 0.09f * U, HoneyRole.Eye, HoneyGroup.Base);
            }

            // Gogus plakasi + cerceve + isik
            Box(chest, chest.position + fwd * 0.64f * U + up * 0.10f * U, bw, new Vector3(1.05f, 0.55f, 0.24f) * U, HoneyRole.Armor, HoneyGroup.Armor);
            Box(chest, chest.position + fwd * 0.775f * U + up * 0.20f * U, bw, new Vector3(1.07f, 0.08f, 0.03f) * U, HoneyRole.Accent, HoneyGroup.Armor);
            Ball(chest, chest.position + fwd * 0.78f * U - up * 0.02f * U, bw, new Vector3(0.2f, 0.2f, 0.1f) * U, HoneyRole.Glow, HoneyGroup.Armor);

            // Omuz zirhlari + eldivenler
            Box(Larm, Larm.position + up * 0.40f * U - right * 0.06f * U, bw * Quaternion.Euler(0, 0, 25), new Vector3(0.78f, 0.20f, 0.85f) * U, HoneyRole.Armor, HoneyGroup.Armor);
            Box(Rarm, Rarm.position + up * 0.40f * U + right * 0.06f * U, bw * Quaternion.Euler(0, 0, -25), new Vector3(0.78f, 0.20f, 0.85f) * U, HoneyRole.Armor, HoneyGroup.Armor);
            Gauntlet(Lfore, Lhand, bones, U, right, up, fwd, bw);
            Gauntlet(Rfore, Rhand, bones, U, right, up, fwd, bw);

            // Alt bacak zirhi
            if (Lcalf) Box(Lcalf, Lcalf.position + fwd * 0.30f * U, bw, new Vector3(0.42f, 0.40f, 0.18f) * U, HoneyRole.Armor, HoneyGroup.Armor);
            if (Rcalf) Box(Rcalf, Rcalf.position + fwd * 0.30f * U, bw, new Vector3(0.42f, 0.40f, 0.18f) * U, HoneyRole.Armor, HoneyGroup.Armor);

            // Kemer + toka
            if (pelvis)
            {
                // A flat cylinder scale of 0.08 gives a 0.16U-thick belt 0.22U above the pelvis,
                // with the buckle 0.45U ahead of it.
                Cyl(pelvis, pelvis.position + up * 0.22f * U, bw, new Vector3(1.12f, 0.08f, 0.88f) * U, HoneyRole.ArmorDark, HoneyGroup.Armor);
                Box(pelvis, pelvis.position + up * 0.22f * U + fwd * 0.45f * U, bw, new Vector3(0.22f, 0.2f, 0.06f) * U, HoneyRole.Accent, HoneyGroup.Armor);
            }

            // Vizor + tac
            if (head)
            {
                // A dark visor ring around the head center, with a glow strip 0.47U in front at
                // the same height.
                Cyl(head, headCenter + up * 0.03f * U, bw, new Vector3(0.95f, 0.04f, 0.95f) * U, HoneyRole.ArmorDark, HoneyGroup.Visor);
                Box(head, headCenter + fwd * 0.47f * U + up * 0.03f * U, bw, new Vector3(0.66f, 0.12f, 0.1f) * U, HoneyRole.Glow, HoneyGroup.Visor);
                Cyl(head, headCenter + up * 0.44f * U, bw, new Vector3(0.56f, 0.05f, 0.56f) * U, HoneyRole.Armor, HoneyGroup.Crown);
                // 5 tac dikeni
                for (int ci = 0; ci < 5; ci++)
                {
                    // Five spikes at 72° steps around up, starting straight ahead.
                    Vector3 d = Quaternion.AngleAxis(ci * 72f, up) * fwd;
                    // The front spike is larger; lifting each by 0.3 of its size puts the front
                    // one at 0.521U.
                    float sz = ci == 0 ? 0.17f : 0.13f;
                    Vector3 p = headCenter + up * (0.47f + sz * 0.3f) * U + d * 0.26f * U;
                    // Each spike faces outward along d and turns 45° around that axis, so the
                    // square box reads as a diamond.
                    Box(head, p, Quaternion.LookRotation(d, up) * Quaternion.Euler(0, 0, 45), new Vector3(sz, sz, 0.05f) * U, HoneyRole.Armor, HoneyGroup.Crown);
                }
                // Same height as the front spike center (0.521U) but 0.29U forward against 0.26U,
                // so the gem sits just in front of it.
                Ball(head, headCenter + up * 0.521f * U + fwd * 0.29f * U, bw, new Vector3(0.07f, 0.07f, 0.05f) * U, HoneyRole.Accent, HoneyGroup.Crown);
                // Boynuzlar + isikli uc bilye.
                for (int side = -1; side <= 1; side += 2)
                {
                    Vector3 b1 = headCenter + up * 0.28f * U + right * (side * 0.30f * U);
                    // Horn direction runs outward, upward and slightly back; side −1 and 1 mirror
                    // it.
                    Vector3 b2 = (right * (side * 0.55f) + up - fwd * 0.25f).normalized;
                    Vector3 t = b1 + b2 * 0.55f * U;
                    // Rod gives a capsule exactly b1 to t long, with the glow ball capping the
                    // tip.
                    Rod(head, b1, t, 0.17f * U, HoneyRole.ArmorDark, HoneyGroup.Horns);
                    Ball(head, t, bw, Vector3.one * 0.11f * U, HoneyRole.Glow, HoneyGroup.Horns); // isik ucu
                }
            }

            // Pelerin + ust serit
            Quaternion capeRot = bw * Quaternion.Euler(8f, 0f, 0f);
            Vector3 capeC = chest.position - fwd * 0.82f * U - up * 0.75f * U;
            Box(chest, capeC, capeRot, new Vector3(1.5f, 1.9f, 0.05f) * U, HoneyRole.Cape, HoneyGroup.Cape);
            // The offset uses the cape's own rotated up, and 0.95U is half its 1.9U height, so the
            // strip lies along the top edge.
            Box(chest, capeC + capeRot * (Vector3.up * 0.95f * U), capeRot, new Vector3(1.55f, 0.1f, 0.08f) * U, HoneyRole.Armor, HoneyGroup.Cape);
            // Sirt cantalari: silindir + isikli kapak + bant.
            for (int side = -1; side <= 1; side += 2)
            {
                // One pack each side, 0.32U off center, behind and above the chest.
                Vector3 pk = chest.position - fwd * 0.80f * U + up * 0.32f * U + right * (side * 0.32f * U);
                Cyl(chest, pk, bw, new Vector3(0.28f, 0.30f, 0.28f) * U, HoneyRole.ArmorDark, HoneyGroup.Packs);
                // Cylinder height is 2·0.30U, so the top is at +0.30U and the glow cap at +0.31U
                // rests on it.
                Cyl(chest, pk + up * 0.31f * U, bw, new Vector3(0.22f, 0.03f, 0.22f) * U, HoneyRole.Glow, HoneyGroup.Packs);
                Cyl(chest, pk - up * 0.08f * U, bw, new Vector3(0.3f, 0.03f, 0.3f) * U, HoneyRole.Accent, HoneyGroup.Packs);
            }

            // Gogus catlaklari (kabuk yuzeyinde)
            {
                // Same center as the first chest fur ball, and cb is half of its (1.75,1.5,1.3)
                // scale, so OnShell puts the cracks on that ball's surface.
                Vector3 ca = chest.position - up * 0.10f * U;
                Vector3 cb = new Vector3(0.875f, 0.75f, 0.65f) * U;
                for (int side = -1; side <= 1; side += 2)
                    Crack(chest, OnShell(ca, cb, new Vector3(0.95f * side, 0.1f, 0.45f), right, up, fwd),
                        OnShell(ca, cb, new Vector3(0.85f * side, -0.2f, 0.55f), right, up, fwd),
                        OnShell(ca, cb, new Vector3(0.95f * side, -0.5f, 0.35f), right, up, fwd), U);
            }
            // Kol/bacak catlaklari
            LimbCrack(Larm, Lfore, U, 0.31f * U, -1f, right, up, fwd);
            LimbCrack(Rarm, Rfore, U, 0.31f * U, 1f, right, up, fwd);
            LimbCrack(Lleg, Lcalf, U, 0.30f * U, -1f, right, up, fwd);
            LimbCrack(Rleg, Rcalf, U, 0.30f * U, 1f, right, up, fwd);

            // Omuz + el kristalleri
            for (int side = -1; side <= 1; side += 2)
            {
                // Larm and Rarm are non-null here because of the early return; hands may be null
                // and are checked.
                Transform shoulder = side < 0 ? Larm : Rarm;
                Transform hand = side < 0 ? Lhand : Rhand;
                Vector3 outward = right * side;
                // Crystals start 0.42U above each shoulder, offset outward along right·side.
                Vector3 c0 = shoulder.position + up * 0.42f * U + outward * 0.12f * U;
                Crystal(shoulder, c0, up + outward * 0.35f, 0.50f * U, 0.15f * U);
                Crystal(shoulder, c0 + outward * 0.15f * U - fwd * 0.08f * U, up * 0.7f + outward, 0.38f * U, 0.12f * U);
                Crystal(shoulder, c0 - fwd * 0.20f * U, up * 0.8f - fwd * 0.6f + outward * 0.2f, 0.32f * U, 0.11f * U);
                if (hand)
                {
                    Crystal(hand, hand.position + outward * 0.20f * U, outward * 0.7f + up * 0.5f + fwd * 0.2f, 0.28f * U, 0.10f * U);
                    Crystal(hand, hand.position + outward * 0.18f * U - fwd * 0.10f * U, outward * 0.6f + up * 0.4f - fwd * 0.4f, 0.22f * U, 0.08f * U);
                }
            }

            // Gorunurluk bilesenleri: kurulan parcalar + gizlenecek orijinal renderer'lar.
            var applier = root.gameObject.AddComponent<HoneySkinApplier>();
            applier.Parts = parts.ToArray();
            applier.Roles = partRoles.ToArray();
            applier.Groups = partGroups.ToArray();
            var hider = root.gameObject.AddComponent<HoneyModelHider>();
            hider.Originals = origRenderers;
        }

        // ----- yardimcilar -----
        static Transform FirstChild(Transform t) => (t && t.childCount > 0) ? t.GetChild(0) : null;

        /// <summary>
        /// These three wrappers skip silently on a null bone, which lets Build pass bones that may
        /// be missing.
        /// </summary>
        static void Ball(Transform bone, Vector3 pos, Quaternion rot, Vector3 size, HoneyRole role, HoneyGroup group)
        { if (bone) MakePart(bone, PrimitiveType.Sphere, pos, rot, size, role, group); }
        static void Box(Transform bone, Vector3 pos, Quaternion rot, Vector3 size, HoneyRole role, HoneyGroup group)
        { if (bone) MakePart(bone, PrimitiveType.Cube, pos, rot, size, role, group); }
        static void Cyl(Transform bone, Vector3 pos, Quaternion rot, Vector3 size, HoneyRole role, HoneyGroup group)
        { if (bone) MakePart(bone, PrimitiveType.Cylinder, pos, rot, size, role, group); }

        static void Limb(Transform from, Transform to, float thickness, HoneyRole role, HoneyGroup group)
        {
            if (!from || !to) return;
            Vector3 a = from.position, b = to.position;
            float len = Vector3.Distance(a, b);
            // Coincident joints give no direction for FromToRotation, so no part is made.
            if (len < 0.001f) return;
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, (b - a) / len);
            MakePart(from, PrimitiveType.Capsule, (a + b) * 0.5f, rot, new Vector3(thickness, len * 0.6f, thickness), role, group);
        }

        // Ince uzamis kapsul (boynuz)
        static void Rod(Transform bone, Vector3 a, Vector3 b, float thickness, HoneyRole role, HoneyGroup group)
        {
            if (!bone) return;
            float len = Vector3.Distance(a, b);
            if (len < 0.001f) return;
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, (b - a) / len);
            // Scale len·0.5 on the 2-tall capsule makes it exactly len long from end to end.
            MakePart(bone, PrimitiveType.Capsule, (a + b) * 0.5f, rot, new Vector3(thickness, len * 0.5f, thickness), role, group);
        }

        // Iki nokta arasina cap verilerek yazilan silindir (eldiven).
        static void CylBetween(Transform bone, Vector3 a, Vector3 b, float diameter, HoneyRole role, HoneyGroup group)
        {
            if (!bone) return;
            float len = Vector3.Distance(a, b);
            if (len < 0.001f) return;
            Quaternion rot = Quaternion.FromToRotation(Vector3.up, (b - a) / len);
            // The cylinder primitive is also 2 tall, so len·0.5 spans exactly from a to b.
            MakePart(bone, PrimitiveType.Cylinder, (a + b) * 0.5f, rot, new Vector3(diameter, len * 0.5f, diameter), role, group);
        }

        // Iki nokta arasina uzanan, eksen yonunde kare kesitli bar
        static void Bar(Transform bone, Vector3 a, Vector3 b, float thickness, HoneyRole role, HoneyGroup group, float twist)
        {
            if (!bone) return;
            Vector3 d = b - a;
            float len = d.magnitude;
            if (len < 0.0001f) return;
            Vector3 z = d / len;
            // LookRotation needs an up that is not parallel to the axis; for near-vertical bars
            // world forward is used instead.
            Vector3 arb = Mathf.Abs(Vector3.Dot(z, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;
            // Twist spins the bar about its own length axis; Crystal uses 45°.
            Quaternion rot = Quaternion.LookRotation(z, arb) * Quaternion.Euler(0, 0, twist);
            // The cube is 1 unit, so a z scale of len spans a to b with a square cross-section.
            MakePart(bone, PrimitiveType.Cube, (a + b) * 0.5f, rot, new Vector3(thickness, thickness, len), role, group);
        }

        /// <summary>
        /// Placement is given in world space; SetParent with worldPositionStays keeps it, so the
        /// part stays fixed relative to the bone as it animates.
        /// </summary>
        static void MakePart(Transform bone, PrimitiveType type, Vector3 pos, Quaternion rot, Vector3 size, HoneyRole role, HoneyGroup group)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = "HoneyGorillaPart" + (partCounter++);
            var col = go.GetComponent<Collider>();
            // The collider is removed right away so the part takes no part in physics.
            if (col) Object.DestroyImmediate(col);
            go.transform.position = pos;
            go.transform.rotation = rot;
            go.transform.localScale = size;
            go.transform.SetParent(bone, true);
            // The layer is copied from the bone so the part renders under the same camera rules as
            // the model.
            go.layer = bone.gameObject.layer;
            var mr = go.GetComponent<MeshRenderer>();
            mr.sharedMaterial = HoneySkins.GetMaterial(SkinType.Normal, role);
            // Base parts are always shown; other groups start hidden unless their flag is set in
            // the Normal palette's Groups mask.
            if (group != HoneyGroup.Base && (HoneySkins.Palettes[SkinType.Normal].Groups & group) == 0)
                go.SetActive(false);
            // Hidden parts are still recorded, so the applier arrays hold every part in creation
            // order.
            parts.Add(mr); partRoles.Add((int)role); partGroups.Add((int)group);
        }
    }
}
