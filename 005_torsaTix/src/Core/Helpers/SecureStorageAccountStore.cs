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
        /// <summary>
        /// If no stored account has this username, the unchanged list is written back.
        /// </summary>
        public static async Task Delete(User account, string serviceId)
        {
            var accounts = await FindAccountsForServiceAsync(serviceId);

            accounts.RemoveAll(a => a.Username == account.Username);

            string json = JsonConvert.SerializeObject(accounts);
            await SecureStorage.SetAsync(serviceId, json);
        }

        public static async Task SaveAsync(User account, string serviceId)
        {
            var accounts = await FindAccountsForServiceAsync(serviceId);

            // Removing before adding keeps one entry per username and puts the saved account at
            // the end.
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);

            string json = JsonConvert.SerializeObject(accounts);
            await SecureStorage.SetAsync(serviceId, json);
        }

        /// <summary>
        /// Returns new User objects, so changing them does not touch storage until SaveAsync is
        /// called.
        /// </summary>
        public static async Task<List<User>> FindAccountsForServiceAsync(string serviceId)
        {
            String str = await SecureStorage.GetAsync(serviceId);
            // A missing entry (null string), malformed JSON or a user with null Properties throws
            // here, and the method then returns an empty list.
            try
            {
                var result = JsonConvert.DeserializeObject<List<User>>(str);
                List<User> accountCopies = new List<User>();
                foreach (User account in result)
                {
                    User aCopy = new User();
                    aCopy.Username = account.Username;
                    aCopy.Properties = new Dictionary<string, string>();
                    foreach (var key in account.Properties.Keys)
                    {
                        aCopy.Properties[key] = account.Properties[key];
                    }

                    accountCopies.Add(aCopy);
                }

                return accountCopies;
            }
            catch (Exception ex)
            {
                LogUtil.Info(ex.Message);
            }

            return new List<User>();
        }
    }
}
