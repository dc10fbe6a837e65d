using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace AlriLin.Licensing;

public static partial class LicenseApiClient
{
    /// <summary>
    /// Posts the body as JSON to the service, with the session token as a bearer token when one is
    /// given. A status other than success is thrown as LicenseApiException with the service's error
    /// code and message.
    /// </summary>
    private static async Task<ApiResponse> SendAsync(HttpMethod method, string path, object body, string token)
    {
        using var request = new HttpRequestMessage(method, ApiConfig.GetApiBaseUrl() + path);
        if (body != null)
            request.Content = new StringContent(JsonSerializer.Serialize(body, body.GetType()), Encoding.UTF8, "application/json");
        if (!string.IsNullOrEmpty(token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var response = await Http.SendAsync(request).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        ApiResponse data;
        try { data = JsonSerializer.Deserialize<ApiResponse>(text) ?? new ApiResponse(); }
        catch (JsonException) { data = new ApiResponse(); }

        if (!response.IsSuccessStatusCode)
            throw new LicenseApiException((int)response.StatusCode, data.Error, data.Message ?? data.Error ?? response.ReasonPhrase);
        return data;
    }
}
