/*
 * One entry of the ranking server's lists: a player's Facebook id, name, global rank, score and
 * country. An entry with no FacebookId marks the gap between the top list and the list around me.
 */
namespace Britevex
{
    public class RankingData
    {
        public string FacebookId { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
        public long Score { get; set; }
        public string CountryCode { get; set; }
    }
}
