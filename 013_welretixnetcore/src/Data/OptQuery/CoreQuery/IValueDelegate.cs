/*
 * Generic single-method interfaces whose Invoke takes one to five typed arguments and returns
 * TOut; in each, the last type parameter is the result type.
 */
namespace welreTix.netcore.Data.OptQuery.CoreQuery
{
    public interface IValueDelegate<TIn, TOut>
    {
        TOut Invoke(TIn arg);
    }

    public interface IValueDelegate<TIn1, TIn2, TOut>
    {
        TOut Invoke(TIn1 arg1, TIn2 arg2);
    }

    public interface IValueDelegate<TIn1, TIn2, TIn3, TOut>
    {
        TOut Invoke(TIn1 arg1, TIn2 arg2, TIn3 arg3);
    }

    public interface IValueDelegate<TIn1, TIn2, TIn3, TIn4, TOut>
    {
        TOut Invoke(TIn1 arg1, TIn2 arg2, TIn3 arg3, TIn4 arg4);
    }

    public interface IValueDelegate<TIn1, TIn2, TIn3, TIn4, TIn5, TOut>
    {
        TOut Invoke(TIn1 arg1, TIn2 arg2, TIn3 arg3, TIn4 arg4, TIn5 arg5);
    }
}
