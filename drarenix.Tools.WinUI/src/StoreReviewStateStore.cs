/*
 * Stores one flag in the app's local settings under a fixed key: whether the user dismissed the
 * store review prompt. If settings access throws, reads return false and writes are silently
 * dropped.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage;

namespace drarenix.Tools
{
    public sealed class StoreReviewStateStore : StoreReview.IStoreReviewStateStore
    {
        private const string Key = "pmTools.StoreReview.Dismissed";

        public Task<bool> IsDismissedAsync()
        {
            try
            {
                var values = ApplicationData.Current.LocalSettings.Values;
                // A missing key and a stored value that is not a bool both read as not dismissed.
                return Task.FromResult(values.TryGetValue(Key, out var raw) && raw is bool b && b);
            }
            catch (Exception) { return Task.FromResult(false); }
        }

        public Task SetDismissedAsync(bool dismissed)
        {
            try { ApplicationData.Current.LocalSettings.Values[Key] = dismissed; }
            catch (Exception) { }
            return Task.CompletedTask;
        }
    }
}
