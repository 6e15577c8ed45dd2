/*
 * Marks a placeholder row with the farmland id it should display.
 */
using UnityEngine;

namespace Britevex
{
    public class IfNewFarmlandDialogRootItem : MonoBehaviour
    {
        public int FarmlandId { get; set; }
    }
}
