/*
 * Holds one item row loaded into the static Table: purchase product identifiers, gem and money
 * prices, type and parameter, sale and disposable flags, description and group.
 */
namespace Britevex
{
	public class ItemData : GameData
	{
		public static ItemDataTable Table;

		public string IapProductId;
		public string IapProductNameGoogle;
		public string IapProductNameApple;

		public int GemPrice { get; set; }
		public int MoneyPrice { get; set; }
		public ItemType Type { get; set; }
		public int Param { get; set; }
		public bool IsSale { get; set; }
		public bool IsDisposable { get; set; }
		public string Desc { get; set; }
		public int GroupId { get; set; }
	}
}
