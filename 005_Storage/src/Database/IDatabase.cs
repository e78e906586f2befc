using System;
using System.Threading.Tasks;

namespace Database
{
    public interface IDatabase<T>
    {
        Task ExecuteAsync(Action<T> action, bool exclusive = false);

        Task<TResult> QueryAsync<TResult>(Func<T, TResult> func, bool exclusive = false);

        Task ExecuteOnConnectionAsync(Action<T> action, bool exclusive = false);

        Task ExecuteLockedAsync(Action<T> action, bool exclusive = false);

        Task<TResult> QueryLockedAsync<TResult>(Func<T, TResult> func, bool exclusive = false);
    }
}
