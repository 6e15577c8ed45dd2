/*
 * Each frame, turns on the GraphicRaycaster of each direct child only when that child has at least
 * one active child, so layers with nothing shown take no raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace sm
{
    public class GraphicRaycasterController : MonoBehaviour
    {
        private void Start()
        {
        }

        private void Update()
        {
            for (int childCount = this.gameObject.transform.childCount, i = 0; i < childCount; i++)
            {
                Transform child = this.gameObject.transform.GetChild(i);
                GraphicRaycaster raycaster = child.GetComponent<GraphicRaycaster>();
                if (raycaster == null)
                    continue;
                // Only each grandchild's own activeSelf flag is checked, not whether it is active
                // in the hierarchy.
                bool noChildActive = true;
                for (int j = 0; j < child.childCount; j++)
                {
                    if (child.GetChild(j).gameObject.activeSelf)
                    {
                        noChildActive = false;
                        break;
                    }
                }
                // A child with no children counts as empty and gets its raycaster disabled. The
                // enabled flag is written only when it has to change.
                if (noChildActive && raycaster.enabled)
                    raycaster.enabled = false;
                else if (!noChildActive && !raycaster.enabled)
                    raycaster.enabled = true;
            }
        }
    }
}
