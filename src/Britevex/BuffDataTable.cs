/*
 * Table of buff rows that builds no extra index on load.
 */
using UnityEngine;

namespace Britevex
{
    public class BuffDataTable : GameDataTable<BuffData>
    {
        protected override void OnLoad()
        {

        }
    }
}
