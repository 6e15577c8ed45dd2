// Stand-in for the Spine runtime and spine-unity: headless there is no skeleton to pose or draw, so
// these are plain data holders with the members that the game (SkeletonGraphic) and the Spine
// fragments in src/ use.
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Skeleton { }

    public class AtlasPage { }

    public class ExposedList<T> { }

    public class Event { }
}

public class SkeletonRenderer : MonoBehaviour { }

public class SkeletonGraphic : MaskableGraphic
{
    public float timeScale = 1f;

    public string AnimationName { get; set; }

    // No bones to put back headless.
    public void SetToSetupPose() { }
}
