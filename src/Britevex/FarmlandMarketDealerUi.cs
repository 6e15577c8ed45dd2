/*
 * Builds a market dealer panel by instantiating a prefab and caching its child objects and
 * localized texts, found by path. Create must run first, because SetParent moves the instance that
 * Create stored. Clear only drops the cached references; it does not destroy the instantiated
 * object, which stays in the scene.
 */
namespace Britevex
{
	using UnityEngine;

    public class FarmlandMarketDealerUi
	{
        public GameObject    MarketDealerGo;
        public GameObject    PriceGo;
        public TextLocalizer SaleText;
        public TextLocalizer CompareText;
        public TextLocalizer RemainTimeText;
        public TextLocalizer ProductNothingText;

        /// <summary>
        /// Each lookup uses a fixed path under the new instance. If a path is absent, Find returns
        /// null and the following gameObject or GetComponent call throws.
        /// </summary>
        public void Create(GameObject source)
        {
            MarketDealerGo      = G.ResourceManager.Instantiate(source);
            PriceGo             = MarketDealerGo.transform.Find("Price").gameObject;
            SaleText            = MarketDealerGo.transform.Find("Price/SaleText").GetComponent<TextLocalizer>();
            CompareText         = MarketDealerGo.transform.Find("Price/CompareText").GetComponent<TextLocalizer>();
            RemainTimeText      = MarketDealerGo.transform.Find("RemainTimeText").GetComponent<TextLocalizer>();
            ProductNothingText  = MarketDealerGo.transform.Find("ProductNothingText").GetComponent<TextLocalizer>();

            // Seeds the comparison label with 0% right after lookup, replacing whatever text the
            // prefab carried.
            CompareText.Text = "0%";
        }

        /// <summary>
        /// Passing false keeps the instance's local position, rotation and scale rather than
        /// keeping its world placement under the new parent.
        /// </summary>
        public void SetParent(GameObject parent)
        {
            MarketDealerGo.transform.SetParent(parent.transform, false);
        }

        /// <summary>
        /// After this, calling SetParent again would throw until Create runs again.
        /// </summary>
        public void Clear()
        {
            MarketDealerGo      = null;
            PriceGo             = null;
            SaleText            = null;
            CompareText         = null;
            RemainTimeText      = null;
            ProductNothingText  = null;
        }
    }
}
