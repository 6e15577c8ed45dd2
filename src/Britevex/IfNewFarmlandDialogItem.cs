/*
 * Pooled item state: farmland id, layout type and whether the buy listener exists.
 */
using UnityEngine;

namespace Britevex
{
    public class IfNewFarmlandDialogItem : MonoBehaviour
    {
        public int FarmlandId;

        public bool IsBuyButtonHandlerAttached;

        public NewFarmlandDialogItemType Type;
    }
}
