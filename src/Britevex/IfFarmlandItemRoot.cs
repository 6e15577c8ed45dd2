/*
 * Finds the IfFarmlandItem on this object's first child, or returns null when there are no
 * children, and stores a FarmlandId beside it.
 */
using UnityEngine;

namespace Britevex
{
    public class IfFarmlandItemRoot : MonoBehaviour
    {
        public int FarmlandId;

        public IfFarmlandItem GetFarmlandItem()
        {
            if (gameObject.transform.childCount == 0)
            {
                return null;
            }

            var child = gameObject.transform.GetChild(0);
            return child.GetComponent<IfFarmlandItem>();
        }
    }
}
