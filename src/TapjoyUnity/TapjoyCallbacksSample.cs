/*
 * Supplies Tapjoy runtime callbacks whose Fyber user ID lookup returns an empty string.
 */
using UnityEngine;

namespace TapjoyUnity
{
    public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks
    {
        public override string GetFyberUserId() { return string.Empty; }
    }
}
