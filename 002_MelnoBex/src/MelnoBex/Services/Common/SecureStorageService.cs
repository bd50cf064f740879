/*
 * Wraps Xamarin.Essentials SecureStorage behind ISecureStorageService and adds object storage as
 * JSON through Newtonsoft.Json. Each try block passes any exception from the platform store on to
 * the caller, so storage failures reach the call site. Objects are serialized to a string when
 * written and deserialized when read, so the writer and the reader must agree on the type T.
 */
using MelnoBex.Services.Common;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelnoBex.Services.Common
{
    public class SecureStorageService : ISecureStorageService
    {
        public async Task<string> GetAsync(string key)
        {
            try
            {
                return await SecureStorage.GetAsync(key);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Remove(string key)
        {
            try
            {
                SecureStorage.Remove(key);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void RemoveAll()
        {
            try
            {
                // This clears every stored entry and is the call Logout uses to end a session.
                SecureStorage.RemoveAll();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task SetAsync(string key, string value)
        {
            try
            {
                await SecureStorage.SetAsync(key, value);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task SetObjectAsync(string key, object value)
        {
            // Serialization runs outside the try, so a serialization error propagates without
            // passing through the catch.
            var json = JsonConvert.SerializeObject(value);
            try
            {
                await SecureStorage.SetAsync(key, json);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<T> GetObjectAsync<T>(string key)
        {
            try
            {
                var json = await SecureStorage.GetAsync(key);
                // A missing key, which reads as null, or an empty string returns default(T) with
                // no parse attempt: null for a class type, 0 for int.
                if (string.IsNullOrEmpty(json))
                {
                    return default;
                }
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
