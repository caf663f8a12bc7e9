/*
 * Each late update resets world rotation to the parent's yaw, removing pitch and roll; it does
 * nothing without a parent.
 */
using UnityEngine;

namespace HoneyMod
{
    public class HoneyKeepUpright : MonoBehaviour
    {
        void LateUpdate()
        {
            if (transform.parent)
                transform.rotation = Quaternion.Euler(0f, transform.parent.eulerAngles.y, 0f);
        }
    }
}
