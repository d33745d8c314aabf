/*
 * Queries the web API for an organisation's stories, either as a yes/no existence check or as a
 * list of Course items, optionally narrowed by role. Every method rejects ABLE versions without
 * stories before any request. Cancellation is checked between steps, and a cancelled call answers
 * false or null rather than throwing.
 */
using ABLEWeb.Common.Exceptions;
using ABLEWeb.Common.Extensions;
using ABLEWeb.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ABLEWeb.Services
{
    public class StoryService : IStoryService
    {
        private readonly IHttpClientFactory HttpClientFactory;

        public StoryService(IHttpClientFactory httpClientFactory)
        {
            HttpClientFactory = httpClientFactory;
        }

        public async Task<bool> HasStoriesAsync(string organisationCode, Common.Enums.ABLEVersion ableVersion, string role = null, CancellationToken cancellationToken = default)
        {
            if (!ableVersion.HasStories())
                throw new ABLESystemUnsupportedException(ableVersion, $"{ableVersion} does not support Stories.");

            // Only non-blank roles are URL-encoded; a null role interpolates as nothing, giving
            // the query "?role=".
            if (!string.IsNullOrWhiteSpace(role))
                role = WebUtility.UrlEncode(role);

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateClient(httpClientName);

            if (cancellationToken.IsCancellationRequested)
                return false;

            // The using declaration disposes the response at method end, after the body has been
            // read.
            using var response = await httpClient.GetAsync($"stories/{organisationCode}/exist?role={role}");

            if (cancellationToken.IsCancellationRequested)
                return false;

            string responseBody = await response.Content.ReadAsStringAsync();

            // The body is text parsed by Convert.ToBoolean, so "true" or "False" work and other
            // text throws FormatException.
            return !cancellationToken.IsCancellationRequested && Convert.ToBoolean(responseBody);
        }

        public async Task<Course> GetStoryAsync(string storyCode, string organisationCode, Common.Enums.ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // Loads the organisation's stories with no role filter, then picks one by code. The
            // cancellation check comes before First, so a null list from a cancelled load is never
            // searched. First throws InvalidOperationException when no story has the code.
            var stories = await this.GetStoriesAsync(organisationCode, ableVersion, cancellationToken: cancellationToken);

            if (cancellationToken.IsCancellationRequested)
                return null;

            return stories.First(x => x.Code == storyCode);
        }

        public async Task<IEnumerable<Course>> GetStoriesAsync(string organisationCode, Common.Enums.ABLEVersion ableVersion, string role = null, CancellationToken cancellationToken = default)
        {
            if (!ableVersion.HasStories())
                throw new ABLESystemUnsupportedException(ableVersion, $"{ableVersion} does not support Stories.");

            if (!string.IsNullOrWhiteSpace(role))
                role = WebUtility.UrlEncode(role);

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateClient(httpClientName);

            if (cancellationToken.IsCancellationRequested)
                return null;

            return await httpClient
                .GetFromJsonAsync<IEnumerable<Course>>($"stories/{organisationCode}?role=" + role);
        }
    }
}
