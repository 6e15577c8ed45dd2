/*
 * Holds one share entry row with its share type, title, description and photo URL.
 */
using UnityEngine;

namespace Britevex
{
	public class SNSShareData : GameData
	{
		public static SNSShareDataTable Table;

		public SNSShareType Type { get; set; }
		public string Title { get; set; }
		public string Desc { get; set; }
		public string PhotoUrl { get; set; }
	}
}
