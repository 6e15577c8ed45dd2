/*
 * While this object's Animation plays, marks every UI Graphic beneath it dirty each frame, and
 * once more after it stops, so animated values reach the canvas.
 */
using System.Linq;
using UnityEngine;

public class GraphicAnimationApply : MonoBehaviour
{
    private Animation cachedAnimation;

    private UnityEngine.UI.Graphic[] cachedGraphics;

    private void Start()
    {
        this.cachedAnimation = this.GetComponent<Animation>();
    }

    private void LateUpdate()
    {
        if (this.cachedAnimation != null)
        {
            if (this.cachedAnimation.isPlaying)
            {
                if (this.cachedGraphics == null)
                    this.cachedGraphics = this.transform.GetComponentsInChildren<UnityEngine.UI.Graphic>().ToArray();
                foreach (var graphic in this.cachedGraphics)
                    graphic.SetAllDirty();
            }
            else if (this.cachedGraphics != null)
            {
                // A last dirty pass picks up the final animated frame. The cache is then cleared
                // so the next playback scans again.
                foreach (var graphic in this.cachedGraphics)
                    graphic.SetAllDirty();
                this.cachedGraphics = null;
            }
        }
    }
}
