/*
 * Declares two call delegates: a parameterless one that returns object, and one that takes a
 * target plus variable arguments.
 */
using System.Linq.Expressions;

namespace Newtonsoft.Json.Utilities
{
    public delegate object D1();
    internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
