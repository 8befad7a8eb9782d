using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CoreLib
{
    /// <summary>
    /// The licence service's HTTP calls to the licence server at ServerAddress, which the start
    /// sets. A refusal (any status other than success) or no address throws, and the service
    /// counts it as a failed request.
    /// </summary>
    public class AssistantSite : AssistantStack
    {
        public static Uri ServerAddress;

        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        static Uri Address(string relative)
        {
            if (ServerAddress == null)
            {
                throw new InvalidOperationException(nameof(ServerAddress));
            }
            return string.IsNullOrEmpty(relative) ? ServerAddress : new Uri(ServerAddress, relative);
        }

        /// <summary>
        /// Posts the request fields as a form and returns the answer (the bundle text).
        /// </summary>
        public async Task<string> QuoteDirectory(Dictionary<string, string> currentFilter)
        {
            using (var response = await client.PostAsync(Address(null), new FormUrlEncodedContent(currentFilter)).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the resource at the given path; when logMap is set a refusal throws, otherwise it
        /// gives null.
        /// </summary>
        public async Task<string> AllocateDirectory(string currentFilter, bool logMap)
        {
            using (var response = await client.GetAsync(Address(currentFilter)).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode && !logMap)
                {
                    return null;
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Posts the text to the server.
        /// </summary>
        public async Task PublishAssembly(string currentFilter)
        {
            using (var response = await client.PostAsync(Address(null), new StringContent(currentFilter ?? string.Empty, Encoding.UTF8)).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
