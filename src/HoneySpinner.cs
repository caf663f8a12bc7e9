/*
 * Rotates its object around Axis in local space at Speed degrees per second, independent of frame
 * rate.
 */
using UnityEngine;

namespace HoneyMod
{
    public class HoneySpinner : MonoBehaviour
    {
        public float Speed = 720f;
        public Vector3 Axis = Vector3.right;

        void Update()
        {
            transform.Rotate(Axis * (Speed * Time.deltaTime), Space.Self);
        }
    }
}
