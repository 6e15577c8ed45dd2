/*
 * The cleaner of one farmland: present while its warehouse holds spoiled products, and gone once
 * they are revived. Whoever shows the cleaner may set OnExit to hear that it left.
 */
using System;

namespace Britevex
{
    public class CleanerCustomer
    {
        private Warehouse warehouse;

        public CleanerCustomer(Warehouse warehouse)
        {
            this.warehouse = warehouse;
        }

        public bool IsAppear
        {
            get { return warehouse.SpoilCount > 0; }
        }

        // Nothing to undo here: the cleaner leaves by itself once the spoiled products are revived.
        public Action OnExit { get; set; } = delegate { };
    }
}
