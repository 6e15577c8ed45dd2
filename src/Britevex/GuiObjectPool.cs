/*
 * Keeps two pools of UI GameObjects. Farmland items are keyed by farmland data id and new-farmland
 * dialog items by farmland id, and both are parented under this object while unused. A release
 * stores an item under its key and reparents it here. A get moves the item to the caller's parent
 * and drops it from the pool, or returns null when the key is absent. At start a coroutine waits
 * for the main context to load, then creates one dialog item per farmland data row, one per frame,
 * until the table ends or the stop flag is set.
 */
namespace Britevex
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class GuiObjectPool : MonoBehaviour
    {
        /// <summary>
        /// The preparation coroutine reads this once per frame, so setting it true ends
        /// pre-creation before the next item is made.
        /// </summary>
        public bool IsNewFarmlandDialogItemPrepareStop;

        private Dictionary<int, GameObject> farmlandItems = new Dictionary<int, GameObject>();

        // 신농지 해금 호버 아이템 풀링  
        private Dictionary<int, GameObject> newFarmlandDialogItems = new Dictionary<int, GameObject>();

        private void Start()
        {
            // 신농지 해금 아이템을 미리 생성 해서 풀에 대기.. 
            StartCoroutine(PrepareNewFarmlandDialogItem());
        }

        public void ReleaseFarmlandItemToPool(IfFarmlandItem farmlandItem)
        {
            // A second release with the same id replaces the dictionary entry, and this method
            // does not destroy the object held before it.
            farmlandItems[farmlandItem.Farmland.FarmlandData.Id] = farmlandItem.gameObject;
            // Passing false for worldPositionStays keeps the item's local transform values, so it
            // lays out the same way when reattached later.
            farmlandItem.gameObject.transform.SetParent(this.transform, false);
        }

        /// <summary>
        /// The key is matched against the farmland data ids used on release, whatever the parameter
        /// is called.
        /// </summary>
        public GameObject GetFarmlandItemFromPool(int page, GameObject parent)
        {
            if (farmlandItems.ContainsKey(page))
            {
                var farmlandItem = farmlandItems[page];
                farmlandItem.transform.SetParent(parent.transform, false);
                // Removing the entry hands ownership to the caller, and only a new release puts
                // the item back in the pool.
                farmlandItems.Remove(page);
                return farmlandItem;
            }
            return null;
        }

        public void ReleaseNewFarmlandDialogItemToPool(IfNewFarmlandDialogItem newFarmlandDialogItem)
        {
            newFarmlandDialogItems[newFarmlandDialogItem.FarmlandId] = newFarmlandDialogItem.gameObject;
            newFarmlandDialogItem.gameObject.transform.SetParent(this.transform, false);
        }

        public GameObject GetNewFarmlandDialogItemFromPool(int farmlandId, GameObject parent)
        {
            if (newFarmlandDialogItems.ContainsKey(farmlandId))
            {
                var newFarmlandDialogItem = newFarmlandDialogItems[farmlandId];
                newFarmlandDialogItem.transform.SetParent(parent.transform, false);
                newFarmlandDialogItems.Remove(farmlandId);
                return newFarmlandDialogItem;
            }
            return null;
        }

        /// <summary>
        /// Unlike the get method, this leaves the item in the pool and parented here.
        /// </summary>
        public GameObject PeekNewFarmlandDialogItem(int farmlandId)
        {
            if (newFarmlandDialogItems.ContainsKey(farmlandId))
            {
                return newFarmlandDialogItems[farmlandId];
            }
            return null;
        }

        /// <summary>
        /// This destroys the pooled object as well as its entry, and an id that is not pooled is
        /// ignored.
        /// </summary>
        public void RemoveNewFarmlandDialogItem(int farmlandId)
        {
            if (newFarmlandDialogItems.ContainsKey(farmlandId))
            {
                var item = newFarmlandDialogItems[farmlandId];
                Destroy(item);
                newFarmlandDialogItems.Remove(farmlandId);
            }
        }

        private IEnumerator PrepareNewFarmlandDialogItem()
        {
            while (true)
            {
                // The coroutine waits a frame at a time until the main context reports loaded,
                // before it reads the farmland table.
                if (!G.MainContext.IsLoaded)
                {
                    yield return null;
                    continue;
                }
                break;
            }

            var farmlandDataList = FarmlandData.Table.DataList;
            foreach (var farmlandData in farmlandDataList)
            {
                // Yielding before each item spreads the cost at one instantiation per frame.
                yield return null;
                if (IsNewFarmlandDialogItemPrepareStop)
                {
                    break;
                }
                // If the context stops being loaded partway through, that row is skipped and not
                // retried.
                if (!G.MainContext.IsLoaded)
                {
                    continue;
                }
                var item = IfNewFarmlandDialog.InstantiateFarmlandItem(farmlandData);
                ReleaseNewFarmlandDialogItemToPool(item.GetComponent<IfNewFarmlandDialogItem>());
            }
        }


    }
}
