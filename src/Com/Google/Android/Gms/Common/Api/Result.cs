/*
 * Mirrors the Google Play services result type: anything that carries a Status.
 */
namespace Com.Google.Android.Gms.Common.Api {
	
	public interface Result
	{
		Status getStatus();
	}
}
