/*
 * Callback that is told, through a single bool, whether the Unity view is shown.
 */
namespace Facebook.Unity {
    public delegate void HideUnityDelegate(bool isUnityShown);
}
