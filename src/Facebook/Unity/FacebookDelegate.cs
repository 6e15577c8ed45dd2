/*
 * Generic callback that receives a Facebook result of any type implementing IResult.
 */
namespace Facebook.Unity {
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
