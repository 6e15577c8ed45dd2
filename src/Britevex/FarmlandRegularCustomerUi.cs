/*
 * Builds a regular customer panel from a prefab: Create instantiates it and caches the icon, price
 * group and localized texts found by path. The panel then follows the same order as the market
 * dealer panel: Create first, SetParent to attach it, and Clear to forget the references. Clear
 * does not destroy the object.
 */
namespace Britevex
{
    using UnityEngine;
    using UnityEngine.UI;

    public class FarmlandRegularCustomerUi
	{
		public GameObject    RegularCustomerGo;
		public GameObject    PriceGo;
        public Image         IconImage;
		public TextLocalizer NameText;
        public TextLocalizer MessageText;
		public TextLocalizer RemainTimeText;
		public TextLocalizer SaleText;
  		public TextLocalizer CompareText;
  		public TextLocalizer ProductNothingText;

        /// <summary>
        /// Every path below must exist in the prefab. A missing child makes Find return null, and
        /// the chained gameObject or GetComponent call then throws.
        /// </summary>
        public void Create(GameObject source)
        {
            RegularCustomerGo       = G.ResourceManager.Instantiate(source);
            PriceGo                 = RegularCustomerGo.transform.Find("Price").gameObject;
            // The icon sits one level deeper, inside IconFrame, so its path has two parts.
            IconImage               = RegularCustomerGo.transform.Find("IconFrame/Icon").GetComponent<Image>();
            NameText                = RegularCustomerGo.transform.Find("NameText").GetComponent<TextLocalizer>();
            MessageText             = RegularCustomerGo.transform.Find("MessageText").GetComponent<TextLocalizer>();
            RemainTimeText          = RegularCustomerGo.transform.Find("RemainTimeText").GetComponent<TextLocalizer>();
            SaleText                = RegularCustomerGo.transform.Find("Price/SaleText").GetComponent<TextLocalizer>();
            CompareText             = RegularCustomerGo.transform.Find("Price/CompareText").GetComponent<TextLocalizer>();
            ProductNothingText      = RegularCustomerGo.transform.Find("ProductNothingText").GetComponent<TextLocalizer>();

            // Starts the comparison label at 0% instead of the prefab's own text.
            CompareText.Text        = "0%";
        }

        public void SetParent(GameObject parent)
        {
            // With false, local layout values are kept as authored rather than adjusted to hold
            // the world position.
            RegularCustomerGo.transform.SetParent(parent.transform, false);
        }

        /// <summary>
        /// Nulls only the cached fields. The instance stays in the hierarchy, and SetParent fails
        /// until Create runs again.
        /// </summary>
        public void Clear()
        {
            RegularCustomerGo       = null;
            PriceGo                 = null;
            IconImage               = null;
            NameText                = null;
            MessageText             = null;
            RemainTimeText          = null;
            SaleText                = null;
            CompareText             = null;
            ProductNothingText      = null;
        }
	}
}
