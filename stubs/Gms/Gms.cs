// Stand-in for the Google Play services types that the Java-wrapper fragments in src/Com name (the
// game itself uses none of them): empty types, only so that the fragments compile.
namespace Com.Google.Android.Gms.Common.Api
{
    public class Status { }

    public class GoogleApiClient { }

    public class PendingResult<R> { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats { }

    public class Stats_LoadPlayerStatsResultObject { }
}
