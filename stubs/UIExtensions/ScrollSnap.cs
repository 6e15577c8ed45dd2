// Stand-in for UI Extensions' ScrollSnap (UnityEngine.UI.Extensions): pages over the children of its
// "Content" child. As the library does, it raises onPageChange with its current page at Start and
// whenever the number of active children of its content changes (counted each LateUpdate, the page
// clamped to the pages there are). ChangePage snaps to the page over one frame (IsScrolling meanwhile),
// then raises onPageChange with it.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public delegate void PageSnapChange(int page);

        public event PageSnapChange onPageChange;

        int page;

        int activeCount;

        public bool IsScrolling { get; private set; }

        public int TotalItemCount { get { return transform.Find("Content").childCount; } }

        public void ChangePage(int page)
        {
            this.page = page;
            IsScrolling = true;
        }

        void Start()
        {
            activeCount = CountActive();
            PageChanged();
        }

        void Update()
        {
            if (!IsScrolling) return;
            IsScrolling = false;
            PageChanged();
        }

        void LateUpdate()
        {
            int count = CountActive();
            if (count == activeCount) return;
            activeCount = count;
            page = Mathf.Clamp(page, 0, Mathf.Max(count - 1, 0));
            PageChanged();
        }

        int CountActive()
        {
            int count = 0;
            foreach (Transform child in transform.Find("Content"))
            {
                if (child.gameObject.activeInHierarchy) count++;
            }
            return count;
        }

        void PageChanged()
        {
            if (onPageChange != null) onPageChange(page);
        }
    }
}
