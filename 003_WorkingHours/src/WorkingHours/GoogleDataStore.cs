/*
 * Backs the Google client library's token store with Xamarin.Essentials SecureStorage, saving each
 * value as JSON under its key. Failed reads yield the type's default, failed writes are ignored,
 * and ClearAsync leaves storage untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace WorkingHours
{
    public class GoogleDataStore : IDataStore
    {
        public Task ClearAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// True only when a value is stored under the key.
        /// </summary>
        public async Task<bool> CanDeleteAsync(string key)
        {
            bool result = false;

            try
            {
                result = await SecureStorage.GetAsync(key).ConfigureAwait(false) != null;
            }
            catch (Exception ex) when (ex.HResult == -2146893780)
            {
                // A read that fails with this one HResult removes the entry and reports it as
                // absent.
                await DeleteAsync<object>(key).ConfigureAwait(false);
                result = false;
            }

            return result;
        }

        public Task DeleteAsync<T>(string key)
        {
            SecureStorage.Remove(key);
            return Task.CompletedTask;
        }

        public async Task<T> GetAsync<T>(string key)
        {
            try
            {
                var result = await SecureStorage.GetAsync(key).ConfigureAwait(false);
                if (result == null)
                {
                    // A missing key, or any read or parse failure, gives default(T), for example
                    // null for a reference type.
                    return default;
                }

                return JsonConvert.DeserializeObject<T>(result);
            }
            catch
            {
                return default;
            }
        }

        public async Task StoreAsync<T>(string key, T value)
        {
            try
            {
                await SecureStorage.SetAsync(key, JsonConvert.SerializeObject(value)).ConfigureAwait(false);
            }
            catch { }
        }
    }
}
