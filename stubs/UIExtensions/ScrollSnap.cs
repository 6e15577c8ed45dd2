// Stand-in for UI Extensions' ScrollSnap (UnityEngine.UI.Extensions): pages over the children of its
// "Content" child. ChangePage snaps to the page over one frame (IsScrolling meanwhile), then raises
// onPageChange with it.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public delegate void PageSnapChange(int page);

        public event PageSnapChange onPageChange;

        int page;

        public bool IsScrolling { get; private set; }

        public int TotalItemCount { get { return transform.Find("Content").childCount; } }

        public void ChangePage(int page)
        {
            this.page = page;
            IsScrolling = true;
        }

        void Update()
        {
            if (!IsScrolling) return;
            IsScrolling = false;
            if (onPageChange != null) onPageChange(page);
        }
    }
}
