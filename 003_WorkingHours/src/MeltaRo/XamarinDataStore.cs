/*
 * Token store for the Google API client backed by Xamarin.Essentials SecureStorage, saving each
 * value as JSON under its key. Reads return the type's default when the key is missing or when
 * reading or deserializing throws. Failed writes are swallowed, so a failed read looks the same as
 * a missing entry.
 */
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MeltaRo
{
    public class XamarinDataStore : IDataStore
    {
        public Task ClearAsync()
        {
            SecureStorage.RemoveAll();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The type parameter is unused; the key is removed whatever type it held.
        /// </summary>
        public Task DeleteAsync<T>(string key)
        {
            SecureStorage.Remove(key);
            return Task.CompletedTask;
        }

        public async Task<T> GetAsync<T>(string key)
        {
            try
            {
                var json = await SecureStorage.GetAsync(key);
                if (json == null)
                    return default;

                return JsonConvert.DeserializeObject<T>(json);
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
                await SecureStorage.SetAsync(key, JsonConvert.SerializeObject(value));
            }
            catch 
            {
            }
        }
    }
}
