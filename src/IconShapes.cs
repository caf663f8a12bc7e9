/*
 * Point-in-shape tests capture their parameters in closures; all compare squared distances or
 * signs and count boundary points as inside.
 */
using System;
using UnityEngine;

namespace HoneyMod
{
    // İkon şekilleri — her şekil bir Func<x, y, bool> döndürür (doldurulacak mı?).
    public static class IconShapes
    {
        public static Func<float, float, bool> Circle(float cx, float cy, float r)
        {
            // Squared distance against r² avoids a square root.
            return (x, y) => (x - cx) * (x - cx) + (y - cy) * (y - cy) <= r * r;
        }

        public static Func<float, float, bool> RoundRect(float x0, float y0, float x1, float y1, float rad)
        {
            return (x, y) =>
            {
                if (x < x0 || x > x1 || y < y0 || y > y1) return false;
                // a and b are how far the point lies past the rectangle shrunk by rad, zero inside
                // it. Example: box 0–10, rad 2: (1,1) gives 1²+1² ≤ 4, inside; (0,0) gives 2²+2² >
                // 4, a cut corner.
                float a = Mathf.Max(x0 + rad - x, 0f, x - (x1 - rad));
                float b = Mathf.Max(y0 + rad - y, 0f, y - (y1 - rad));
                return a * a + b * b <= rad * rad;
            };
        }

        // Kalın doğru parça
        public static Func<float, float, bool> Segment(float x0, float y0, float x1, float y1, float width)
        {
            return (x, y) =>
            {
                float dx = x1 - x0, dy = y1 - y0;
                // Projects the point onto the segment and clamps to its ends, which gives round
                // caps.
                float t = Mathf.Clamp01(((x - x0) * dx + (y - y0) * dy) / (dx * dx + dy * dy));
                float px = x0 + dx * t - x, py = y0 + dy * t - y;
                // width is the full thickness, so the test uses the half-width squared.
                return px * px + py * py <= (width * width / 4f);
            };
        }

        public static Func<float, float, bool> Triangle(float ax, float ay, float bx, float by, float cx, float cy)
        {
            return (x, y) =>
            {
                // Each d is the side of one edge the point lies on; mixed signs mean outside,
                // which works for either winding order.
                float d1 = (x - bx) * (ay - by) - (ax - bx) * (y - by);
                float d2 = (x - cx) * (by - cy) - (bx - cx) * (y - cy);
                float d3 = (x - ax) * (cy - ay) - (cx - ax) * (y - ay);
                bool hasNeg = d1 < 0 || d2 < 0 || d3 < 0;
                bool hasPos = d1 > 0 || d2 > 0 || d3 > 0;
                return !(hasNeg && hasPos);
            };
        }

        public static Func<float, float, bool> Arc(float cx, float cy, float r0, float r1, float a0, float a1)
        {
            return (x, y) =>
            {
                float dx = x - cx, dy = y - cy;
                float dist2 = dx * dx + dy * dy;
                if (dist2 < r0 * r0 || dist2 > r1 * r1) return false;
                float ang = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg; // -180..180
                // Angles run 0–360 counterclockwise from +x, so a0 must not exceed a1 for any
                // angle to match.
                if (ang < 0f) ang += 360f;
                return ang >= a0 && ang <= a1;
            };
        }
    }
}
