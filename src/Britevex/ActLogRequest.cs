/*
 * A batch of activity logs sent with the player id, the version and the hash field H.
 */
using System.Collections.Generic;

namespace Britevex
{
    public class ActLogRequest
    {
        public string Snuid;
        public string Ver;
        public string H;
        public List<ActLog> Logs = new List<ActLog>();
    }
}
