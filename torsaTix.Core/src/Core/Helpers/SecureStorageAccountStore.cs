/*
 * Keeps the accounts of each service id as one JSON array stored under that id, in the platform
 * secure store or, where that store is not implemented, in the app settings. Saving and deleting
 * both read the full list through FindAccountsForServiceAsync, change it in memory and write the
 * whole array back. Accounts are matched only by Username.
 */
namespace torsaTix.Core.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    using torsaTix.Model;

    using Xamarin.Essentials;

    public class SecureStorageAccountStore
    {
        // Xamarin.Essentials has no secure store on the PC (netstandard) build; there the settings file keeps the entry.
        static async Task<string> GetAsync(string key)
        {
            try { return await SecureStorage.GetAsync(key); }
            catch (NotImplementedInReferenceAssemblyException) { return Settings.AppSettings.GetValueOrDefault(key, null); }
        }

        static async Task SetAsync(string key, string value)
        {
            try { await SecureStorage.SetAsync(key, value); }
            catch (NotImplementedInReferenceAssemblyException) { Settings.AppSettings.AddOrUpdateValue(key, value); }
        }

        /// <summary>
        /// Removes each account with the same Username; the list is written back even when nothing
        /// matched.
        /// </summary>
        public static async Task Delete(User account, string serviceId)
        {
            var accounts = await FindAccountsForServiceAsync(serviceId);

            accounts.RemoveAll(a => a.Username == account.Username);

            string json = JsonConvert.SerializeObject(accounts);
            await SetAsync(serviceId, json);
        }

        /// <summary>
        /// Works as insert or replace: saving bob into [bob, ann] gives [ann, bob].
        /// </summary>
        public static async Task SaveAsync(User account, string serviceId)
        {
            var accounts = await FindAccountsForServiceAsync(serviceId);

            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);

            string json = JsonConvert.SerializeObject(accounts);
            await SetAsync(serviceId, json);
        }

        public static async Task<List<User>> FindAccountsForServiceAsync(string serviceId)
        {
            String str = await GetAsync(serviceId);
            // A missing entry (null string) or malformed JSON throws here, and the method then
            // returns an empty list.
            try
            {
                var result = JsonConvert.DeserializeObject<List<User>>(str);
                List<User> accountCopies = new List<User>();
                // A stored JSON null deserializes to a null list, so this loop throws and the
                // method also returns an empty list.
                foreach (User account in result)
                {
                    User aCopy = new User();
                    aCopy.Username = account.Username;
                    aCopy.Cookies = account.Cookies;
                    // The copy always gets its own Properties dictionary, empty when the stored
                    // one was null, while Cookies refers to the same dictionary.
                    aCopy.Properties = new Dictionary<string, string>();
                    if (account.Properties != null)
                    {
                        foreach (var key in account.Properties.Keys)
                        {
                            aCopy.Properties[key] = account.Properties[key];
                        }
                    }

                    accountCopies.Add(aCopy);
                }

                return accountCopies;
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers get the same empty list for a missing entry
                // and for unreadable data.
                LogUtil.Info(ex.Message);
            }

            return new List<User>();
        }
    }
}
