/*
 * Picks customer ids at random, weighted by category. OnLoad runs after the base table has filled
 * DataList and its id index. It puts each row with a positive Prob into one list per category,
 * builds copies of the good event, bad event and ad lists without buff rows, then rescales every
 * list so its weights sum to 1. Each PickRandom method passes one list to PickCustomerId, which
 * compares a single random draw against running sums of the weights and returns 0 for an empty
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Britevex
{
	public class CustomerDataTable : GameDataTable<CustomerData>
	{
		/// <summary>
		/// Pairs an id with its weight. Because it is a struct, a list entry must be replaced whole
		/// to change its weight.
		/// </summary>
		private struct CustomerDataProb
		{
			public int CustomerId;
			public float Prob;
		}

		private List<CustomerDataProb> regularCustomerDataProbList;
		private List<CustomerDataProb> goodEventCustomerDataProbList;
		private List<CustomerDataProb> badEventCustomerDataProbList;
		private List<CustomerDataProb> adCustomerDataProbList;
		private List<CustomerDataProb> refundCustomerDataProbList;
		private List<CustomerDataProb> cleanerCustomerDataProbList;
		
		// Non buff only.
		private List<CustomerDataProb> nonBuffGoodEventCustomerDataProbList;
		private List<CustomerDataProb> nonBuffBadEventCustomerDataProbList;
		private List<CustomerDataProb> nonBuffAdCustomerDataProbList;

		protected override void OnLoad()
		{
			regularCustomerDataProbList = new List<CustomerDataProb>();
			goodEventCustomerDataProbList = new List<CustomerDataProb>();
			badEventCustomerDataProbList = new List<CustomerDataProb>();
			adCustomerDataProbList = new List<CustomerDataProb>();
			refundCustomerDataProbList = new List<CustomerDataProb>();
			cleanerCustomerDataProbList = new List<CustomerDataProb>();
			nonBuffGoodEventCustomerDataProbList = new List<CustomerDataProb>();
			nonBuffBadEventCustomerDataProbList = new List<CustomerDataProb>();
			nonBuffAdCustomerDataProbList = new List<CustomerDataProb>();

			foreach (var customerData in DataList)
			{
				// Rows with zero or negative weight never enter any list, so they can never be
				// picked. Categories without a case below are dropped too.
				if (customerData.Prob <= 0f)
					continue;

				switch (customerData.Category)
				{
					case CustomerCategory.T.Regular:
						regularCustomerDataProbList.Add(new CustomerDataProb { CustomerId = customerData.Id, Prob = customerData.Prob });
						break;
					case CustomerCategory.T.GoodEvent:
						goodEventCustomerDataProbList.Add(new CustomerDataProb { CustomerId = customerData.Id, Prob = customerData.Prob });
						break;
					case CustomerCategory.T.BadEvent:
						badEventCustomerDataProbList.Add(new CustomerDataProb { CustomerId = customerData.Id, Prob = customerData.Prob });
						break;
					case CustomerCategory.T.Ad:
						adCustomerDataProbList.Add(new CustomerDataProb { CustomerId = customerData.Id, Prob = customerData.Prob });
						break;
					case CustomerCategory.T.Refund:
						refundCustomerDataProbList.Add(new CustomerDataProb { CustomerId = customerData.Id, Prob = customerData.Prob });
						break;
					case CustomerCategory.T.Cleaner:
						cleanerCustomerDataProbList.Add(new CustomerDataProb { CustomerId = customerData.Id, Prob = customerData.Prob });
						break;
				}
			}

			// Get works here because the base table indexes ids before calling OnLoad. The
			// filtered lists take the raw weights and are rescaled on their own below, so
			// buff-free picks still sum to 1 after the buff rows are removed.
			nonBuffGoodEventCustomerDataProbList.AddRange(goodEventCustomerDataProbList.Where(p => !Get(p.CustomerId).IsBuff).ToList());
			nonBuffBadEventCustomerDataProbList.AddRange(badEventCustomerDataProbList.Where(p => !Get(p.CustomerId).IsBuff).ToList());
			nonBuffAdCustomerDataProbList = adCustomerDataProbList.Where(p => !Get(p.CustomerId).IsBuff).ToList();

			AdjustCustomerDataProbList(regularCustomerDataProbList);
			AdjustCustomerDataProbList(goodEventCustomerDataProbList);
			AdjustCustomerDataProbList(badEventCustomerDataProbList);
			AdjustCustomerDataProbList(adCustomerDataProbList);
			AdjustCustomerDataProbList(refundCustomerDataProbList);
			AdjustCustomerDataProbList(cleanerCustomerDataProbList);
			AdjustCustomerDataProbList(nonBuffGoodEventCustomerDataProbList);
			AdjustCustomerDataProbList(nonBuffBadEventCustomerDataProbList);
			AdjustCustomerDataProbList(nonBuffAdCustomerDataProbList);
		}

		public int PickRandomForRegularId()
		{
			return PickCustomerId(regularCustomerDataProbList);
		}

		public int PickRandomForEventId()
		{
			// A draw above 0.5 selects the good event list, otherwise the bad one, so each has
			// about even odds before the id itself is drawn.
			return PickCustomerId(UnityEngine.Random.Range(0f, 1f) > 0.5f ? goodEventCustomerDataProbList : badEventCustomerDataProbList);
		}

		public int PickRandomForGoodEventId()
		{
			return PickCustomerId(goodEventCustomerDataProbList);
		}

		public int PickRandomForBadEventId()
		{
			return PickCustomerId(badEventCustomerDataProbList);
		}

		public int PickRandomForAdId()
		{
			return PickCustomerId(adCustomerDataProbList);
		}

		public int PickRandomForRefundId()
		{
			return PickCustomerId(refundCustomerDataProbList);
		}

		public int PickRandomForCleanerId()
		{
			return PickCustomerId(cleanerCustomerDataProbList);
		}

		public int PickRandomForNonBuffEventId()
		{
			return PickCustomerId(UnityEngine.Random.Range(0f, 1f) > 0.5f ? nonBuffGoodEventCustomerDataProbList : nonBuffBadEventCustomerDataProbList);
		}

		public int PickRandomForNonBuffGoodEventId()
		{
			return PickCustomerId(nonBuffGoodEventCustomerDataProbList);
		}

		public int PickRandomForNonBuffBadEventId()
		{
			return PickCustomerId(nonBuffBadEventCustomerDataProbList);
		}

		public int PickRandomForNonBuffAdId()
		{
			return PickCustomerId(nonBuffAdCustomerDataProbList);
		}

		/// <summary>
		/// Divides each weight by the total so the list sums to 1; weights 2 and 6 become 0.25 and
		/// 0.75. An empty list has a total of 0, but the loop body then never runs.
		/// </summary>
		private void AdjustCustomerDataProbList(List<CustomerDataProb> probList)
		{
			float totalProb = 0f;
			for (int i = 0; i < probList.Count; ++i)
				totalProb += probList[i].Prob;
			if (totalProb != 1f)
			{
				for (int i = 0; i < probList.Count; ++i)
				{
					// The indexer returns a copy of the struct, so a new value is written back
					// instead of Prob being edited in place.
					probList[i] = new CustomerDataProb
					{
						CustomerId = probList[i].CustomerId,
						Prob = probList[i].Prob / totalProb
					};
				}
			}
		}

		/// <summary>
		/// Returns 0 for a null or empty list, and callers receive that in place of an id.
		/// </summary>
		private int PickCustomerId(List<CustomerDataProb> probList)
		{
			if (probList == null || probList.Count == 0)
				return 0;

			float rand = Random.Range(0f, 1f);
			float frontProb = 0f;
			for (int i = 0; i < probList.Count; ++i)
			{
				// Weights 0.2, 0.3 and 0.5 give running sums 0.2, 0.5 and 1.0. A draw of 0.45
				// first falls below 0.5 and returns the second id.
				frontProb += probList[i].Prob;
				if (rand < frontProb)
					return probList[i].CustomerId;
			}
			// Reached when rounding leaves the final sum just below the draw, or when the draw
			// equals it, e.g. 1.0, since Random.Range on floats can return its maximum.
			return probList.Last().CustomerId;
		}
	}
}
