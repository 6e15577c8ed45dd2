/*
 * Tracks a capacity-limited stock of products grouped by the time they spoil. Warehouse converts
 * day counts into UTC tick spoil times and hands the work to the nested Storage. Storage keeps a
 * sorted map from spoil ticks to amounts and computes its counts on demand. Products whose spoil
 * time has passed count as spoiled but stay stored until they are removed, revived or reset.
 * WarehouseSaveData carries the size and the tick-to-amount map for saving and restoring.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britevex
{
    public class Warehouse
    {
        private Storage storage;

        public Warehouse(int storageSize)
        {
            this.storage = new Storage(storageSize);
        }

        public int StorageSize
        {
            get { return this.storage.StorageSize; }
        }

        public int CurrentCount
        {
            get { return this.storage.CurrentCount; }
        }

        public int SpoilCount
        {
            get { return this.storage.SpoilCount; }
        }

        public int SpoilTonightCount
        {
            get { return this.storage.SpoilTonightCount; }
        }

        public int SpoilTomorrowCount
        {
            get { return this.storage.SpoilTomorrowCount; }
        }

        public bool IsFull
        {
            // Also true when CurrentCount exceeds StorageSize, which can happen after the size is
            // reduced below the stored count.
            get { return StorageSize <= CurrentCount; }
        }

        /// <summary>
        /// Returns a copy, so editing it doesn't change the storage.
        /// </summary>
        public Dictionary<long, int> GetProductList
        {
            get { return storage.ProductList; }
        }

        /// <summary>
        /// Growing is allowed for any non-negative result. Shrinking only requires the size to stay
        /// at zero or above, whatever amount is stored.
        /// </summary>
        public bool IsPossibleStorageSizeChange(int storageSize)
        {
            if (storageSize == this.storage.StorageSize)
            {
                return true;
            }
            if (storageSize > this.storage.StorageSize)
            {
                return this.storage.IsExtendable(storageSize - this.storage.StorageSize);
            }

            return this.storage.IsReducible(this.storage.StorageSize - storageSize);
        }

        /// <summary>
        /// Does not check IsPossibleStorageSizeChange first; an equal size goes through
        /// ReduceStorageSize with zero.
        /// </summary>
        public void SetStorageSize(int storageSize)
        {
            if (storageSize > this.storage.StorageSize)
            {
                this.storage.ExtendStorageSize(storageSize - this.storage.StorageSize);
            }
            else
            {
                this.storage.ReduceStorageSize(this.storage.StorageSize - storageSize);
            }
        }

        /// <param name="expirationDay">0 means same day as harvestDay</param>
        public void AddProduct(int expirationDay, int amount)
        {
            // Uses the current UTC time as the harvest time.
            AddProduct(DateTime.UtcNow, expirationDay, amount);
        }

        public void AddProduct(DateTime harvestTime, int expirationDay, int amount)
        {
            // The spoil time is the midnight 1 + expirationDay days after the harvest date; with
            // expirationDay 0, a harvest at any hour on day D spoils at the start of D+1. All
            // products sharing that date share one key.
            var spoilTime = harvestTime.Date.AddDays(1 + expirationDay).Ticks;
            this.storage.Add(spoilTime, amount);
        }

        public bool RemoveProduct(int amount)
        {
            return this.storage.Remove(amount);
        }

        public bool ReviveSpoilProduct(int expirationDay)
        {
            // Revived products get a fresh spoil time counted from today, as if harvested now.
            var spoilTime = DateTime.UtcNow.Date.AddDays(1 + expirationDay).Ticks;
            return storage.Revive(spoilTime);
        }

        public void ExpireSpoilTime()
        {
            // Moves every product to spoil now, so all of it counts as spoiled.
            this.storage.ExpireSpoilTime(DateTime.UtcNow.Ticks);
        }

        public void ResetSpoilTimeLessThan(int expirationDay)
        {
            // Products spoiling before the resulting date are moved to it; later ones keep their
            // time.
            var spoilTime = DateTime.UtcNow.Date.AddDays(1 + expirationDay).Ticks;
            this.storage.ResetSpoilTimeLessThan(spoilTime);
        }

        public void ExtendSpoilTime(int day)
        {
            this.storage.ExtendSpoilTime(day);
        }

        public DateTime GetNextSpoilTime()
        {
            long? nextSpoilTime = null;

            foreach (var product in storage.ProductList)
            {
                // Keys already reached are spoiled and skipped; DateTime.MinValue means nothing is
                // left to spoil.
                if (product.Key <= DateTime.UtcNow.Ticks) { continue; }
                nextSpoilTime = nextSpoilTime == null ? product.Key : Math.Min(product.Key, (long)nextSpoilTime);
            }

            return nextSpoilTime != null ? new DateTime((long)nextSpoilTime) : DateTime.MinValue;
        }

        public void Clear()
        {
            this.storage.Clear();
        }

        public WarehouseSaveData ToSaveData()
        {
            // ProductList returns a copy, so the save data doesn't share the live map.
            return new WarehouseSaveData { StorageSize = this.storage.StorageSize, ProductList = this.storage.ProductList };
        }

        public void FromSaveData(WarehouseSaveData data)
        {
            // The size is set before the products, and the loaded amounts are not checked against
            // capacity. A null ProductList makes the setter throw.
            this.SetStorageSize(data.StorageSize);
            this.storage.ProductList = data.ProductList;
        }

        public class Storage
        {
            /// <summary>
            /// Keys are spoil times in ticks, kept in ascending order, so iteration visits the
            /// earliest-spoiling batch first.
            /// </summary>
            private SortedDictionary<long, int> productList = new SortedDictionary<long, int>();

            public Storage(int storageSize)
            {
                this.StorageSize = storageSize;
            }

            public int StorageSize { get; private set; }

            public int CurrentCount
            {
                get
                {
                    // Recomputed by summing on every access; Add and Remove each read it more than
                    // once.
                    return productList.Values.Sum();
                }
            }

            public int SpoilCount
            {
                get
                {
                    // A key equal to the current time already counts as spoiled.
                    return productList.Where(p => p.Key <= DateTime.UtcNow.Ticks).Sum(p => p.Value);
                }
            }

            public Dictionary<long, int> ProductList
            {
                get { return new Dictionary<long, int>(productList); }
                // The setter copies into a new sorted map, which restores the tick order.
                set { this.productList = new SortedDictionary<long, int>(value); }
            }

            public int SpoilTonightCount
            {
                get
                {
                    // Counts unspoiled products whose time falls on or before the next UTC
                    // midnight.
                    return productList.Where(p => DateTime.UtcNow.Ticks < p.Key && p.Key <= DateTime.UtcNow.Date.AddDays(1).Ticks).Sum(p => p.Value);
                }
            }

            public int SpoilTomorrowCount
            {
                get
                {
                    // The same window shifted by one day: after the next midnight, up to and
                    // including the one after it.
                    return productList.Where(p => DateTime.UtcNow.Date.AddDays(1).Ticks < p.Key && p.Key <= DateTime.UtcNow.Date.AddDays(2).Ticks).Sum(p => p.Value);
                }
            }

            public bool IsExtendable(int size)
            {
                // Because size is non-negative here, a negative sum can only come from int
                // overflow or an already negative size.
                if (size < 0 || StorageSize + size < 0) { return false; }
                return true;
            }

            public void ExtendStorageSize(int size)
            {
                this.StorageSize += size;
            }

            public bool IsReducible(int size)
            {
                if (size < 0 || StorageSize - size < 0) { return false; }
                return true;
            }

            public void ReduceStorageSize(int size)
            {
                this.StorageSize -= size;
            }

            public void Add(long spoilTime, int amount)
            {
                // Adding to a full storage, or adding a non-positive amount, does nothing and
                // reports nothing.
                if (StorageSize <= CurrentCount || amount <= 0) { return; }

                if (!productList.ContainsKey(spoilTime)) { productList.Add(spoilTime, 0); }

                // An amount larger than the free space is clipped; with size 10, count 8 and
                // amount 5, only 2 are added.
                var currentCount = CurrentCount + amount;
                if (currentCount > StorageSize)
                {
                    productList[spoilTime] += amount - (currentCount - StorageSize);
                }
                else
                {
                    productList[spoilTime] += amount;
                }
            }

            public bool Remove(int amount)
            {
                // Fails without changing anything when amount is non-positive or more than is
                // stored. Spoiled products can be removed too.
                if (amount <= 0 || CurrentCount < amount)
                {
                    return false;
                }

                // Keys are copied because the map changes inside the loop. Removal starts with the
                // earliest spoil time and empties whole batches until the rest fits in one; with
                // batches of 3 and 5, removing 4 clears the first and leaves 4 in the second.
                foreach (var spoilTime in productList.Keys.ToList())
                {
                    if (productList[spoilTime] - amount >= 0)
                    {
                        productList[spoilTime] -= amount;
                        if (productList[spoilTime] == 0)
                        {
                            productList.Remove(spoilTime);
                        }
                        break;
                    }
                    amount -= productList[spoilTime];
                    productList.Remove(spoilTime);
                }

                return true;
            }

            public bool Revive(long newSpoilTime)
            {
                if (CurrentCount == 0) { return false; }

                // Spoiled batches have the earliest keys, so Remove takes exactly those. When
                // nothing is spoiled, Remove(0) fails and Revive returns false.
                int spoilAmount = SpoilCount;
                if (!Remove(spoilAmount)) { return false; }

                Add(newSpoilTime, spoilAmount);
                return true;
            }

            public void ExpireSpoilTime(long spoilTime)
            {
                if (CurrentCount == 0) { return; }
                // All batches collapse into one key at the given time, and the total is kept.
                int currentCount = CurrentCount;

                productList.Clear();
                this.productList[spoilTime] = currentCount;
            }

            public void ResetSpoilTimeLessThan(long spoilTime)
            {
                if (CurrentCount == 0) { return; }

                var newList = new SortedDictionary<long, int>();

                foreach (var cur in productList)
                {
                    // Earlier batches move to the target time, and amounts that land on the same
                    // key are summed.
                    var newSpoilTime = cur.Key > spoilTime ? cur.Key : spoilTime;

                    if (newList.ContainsKey(newSpoilTime))
                        newList[newSpoilTime] += cur.Value;
                    else
                        newList.Add(newSpoilTime, cur.Value);
                }

                this.productList = newList;
            }

            public void ExtendSpoilTime(int day)
            {
                if (CurrentCount == 0) { return; }

                var newList = new SortedDictionary<long, int>();

                foreach (var cur in productList)
                {
                    // Every key shifts by the same number of days, so the keys stay distinct and
                    // Add cannot clash.
                    newList.Add(new DateTime(cur.Key).AddDays(day).Ticks, cur.Value);
                }

                this.productList = newList;
            }

            public void Clear()
            {
                this.productList.Clear();
            }
        }
    }

    /// <summary>
    /// The serializable form; ProductList maps spoil ticks to amounts.
    /// </summary>
    [Serializable]
    public class WarehouseSaveData
    {
        public WarehouseSaveData()
        {

        }
        public int StorageSize { get; set; }

        public Dictionary<long, int> ProductList { get; set; }
    }
}
