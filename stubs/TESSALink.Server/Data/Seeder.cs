// Part of the stand-in for the app's backend: fills the server's local database from the seed file.
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using TESSALink.Server.SignIn;

namespace TESSALink.Server.Data
{
    /// <summary>
    /// The seed file holds the sign-in users ("accounts") and the documents of the server's
    /// database ("documents", in the entity JSON the app stores). On the first start each document
    /// is stored, then each tenant's documents (and the global ones) are put on the change chains
    /// through the initial push of the synchronization, so devices pull them.
    /// </summary>
    public static class Seeder
    {
        public static List<Account> ReadAccounts(ServerSettings settings)
        {
            JObject seed = JObject.Parse(System.IO.File.ReadAllText(settings.SeedFile));
            return seed["accounts"]?.ToObject<List<Account>>() ?? new List<Account>();
        }

        public static async Task SeedOnce(ServerSettings settings, System.IServiceProvider services)
        {
            string marker = Path.Combine(settings.DataDirectory, "seeded");
            if (System.IO.File.Exists(marker))
            {
                return;
            }

            JObject seed = JObject.Parse(System.IO.File.ReadAllText(settings.SeedFile));
            var documents = (seed["documents"] as JArray ?? new JArray()).OfType<JObject>().ToList();

            using (IServiceScope scope = services.CreateScope())
            {
                var store = scope.ServiceProvider.GetRequiredService<ISynchronizationRepository>();
                var synchronization = scope.ServiceProvider.GetRequiredService<ICustomSynchronizationDomainService>();
                var stored = new List<IgniteDocument>();

                foreach (JObject document in documents)
                {
                    string id = document.Value<string>("id");
                    string tenantId = document.Value<string>("tenantId");
                    var expando = JsonConvert.DeserializeObject<ExpandoObject>(document.ToString(Formatting.None), new ExpandoObjectConverter());
                    await store.Publish(tenantId, id, expando);
                    stored.Add(new IgniteDocument(expando));
                }

                foreach (IGrouping<string, IgniteDocument> chain in stored.GroupBy(x => x.TenantId ?? string.Empty))
                {
                    await synchronization.AddCustomInitialChange(chain.Key == string.Empty ? null : chain.Key, chain.ToArray());
                }
            }

            System.IO.File.WriteAllText(marker, documents.Count.ToString());
        }
    }
}
