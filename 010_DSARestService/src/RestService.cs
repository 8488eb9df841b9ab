using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using BelleZo.Controllers.Session;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using static Intel.DSA.CommonCore.Global;

namespace DSARestService
{
    /// <summary>
    /// The DSA service's REST API: listens on http://127.0.0.1:&lt;port&gt;/intel/, reads each request as an
    /// <see cref="ApiMethod"/> ("v1.0/&lt;method&gt;") and answers with the <see cref="ApiResponse"/> of its handler,
    /// whose body is JSON.
    /// </summary>
    public class RestService : LoggingBaseClass
    {
        /// <summary>
        /// The ports the DSA integration bridge tries, in order.
        /// </summary>
        public static readonly int[] HttpBindingPorts = { 28385, 28386, 28387, 28388, 28389 };

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

        private HttpListener _listener = new HttpListener();
        private readonly IClientSettings _clientSettings;

        public RestService(IClientSettings clientSettings)
        {
            _clientSettings = clientSettings;
        }

        /// <summary>
        /// Listens on the first of the ports that is free.
        /// </summary>
        /// <returns>The address listened on.</returns>
        public string Start()
        {
            foreach (var port in HttpBindingPorts)
            {
                var prefix = $"http://127.0.0.1:{port}/intel/";
                try
                {
                    _listener.Prefixes.Clear();
                    _listener.Prefixes.Add(prefix);
                    _listener.Start();
                    Task.Run(Listen);
                    return prefix;
                }
                catch (HttpListenerException ex)
                {
                    Logging.TraceWarning($"Cannot listen on {prefix}: {ex.Message}", GetType());
                    _listener = new HttpListener();
                }
            }

            throw new InvalidOperationException("No port to listen on");
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                var _ = Task.Run(() => Answer(context));
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            ApiResponse response;
            try
            {
                var apiMethod = new ApiMethod(context.Request.Url.AbsolutePath.Substring("/intel/".Length), context.Request);
                response = await Handle(apiMethod);
            }
            catch (Exception ex)
            {
                Logging.TraceError($"{context.Request.HttpMethod} {context.Request.Url} failed", ex, GetType());
                response = new ApiResponse().Populate(500, ex.GetBaseException().Message);
            }

            Logging.TraceInformation($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {response.StatusCode}", GetType());
            var body = Encoding.UTF8.GetBytes(response.Response == null ? "" : JsonSerializer.Serialize(response.Response, JsonOptions));
            context.Response.StatusCode = response.StatusCode;
            context.Response.StatusDescription = response.Message;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private async Task<ApiResponse> Handle(ApiMethod apiMethod)
        {
            var parameters = apiMethod.Parameters;
            var userLanguage = Localization.GetUserLanguageFromUriPath(Parameter(parameters, "language"), Parameter(parameters, "country"));
            int.TryParse(Parameter(parameters, "historypagesize"), out var historyPageSize);
            var body = parameters.TryGetValue(ApiMethod.REQUEST_BODY_KEY, out var json) ? JsonDocument.Parse(json).RootElement : default(JsonElement);

            switch (apiMethod.Method)
            {
                case "ping":
                    return Ok(new Dictionary<string, int> { ["id"] = 200 });
                case "detect/getproductsanddownloads":
                    return Ok(await new Detect().GetProductsAndDownloads(userLanguage, historyPageSize, apiMethod.FromIntegrationBridge));
                case "detect/getproductsanddownloadsrefresh":
                    return Ok(await new Detect().GetProductsAndDownloadsRefresh(userLanguage, historyPageSize, apiMethod.FromIntegrationBridge));
                case "detect/getproductsanddownloadsafterinstall":
                    return Ok(await new Detect().GetProductsAndDownloadsAfterInstall(userLanguage, historyPageSize, apiMethod.FromIntegrationBridge));
                case "download":
                    await new Download().Start(Ids(body));
                    return Ok(null);
                case "download/progress":
                    return Ok(PersistentSession.GetInstance().GetDownloadProgress());
                case "download/cancel":
                    await new Download().Cancel(Id(body));
                    return Ok(null);
                case "install":
                    await new Install().Start(Ids(body), body.TryGetProperty("mode", out var mode) ? (InstallMode)mode.GetInt32() : InstallMode.Default);
                    return Ok(null);
                case "install/cancel":
                    await new Install().Cancel(Id(body));
                    return Ok(null);
                case "install/progress":
                    return Ok(PersistentSession.GetInstance().GetInstallProgress());
                case "selfupdate/update":
                    return Ok(await new SelfUpdate().IsLatest());
                case "settings/getallsettings":
                    return Ok(_clientSettings.GetAllSettings(userLanguage));
                case "settings/setsetting":
                    return Ok(_clientSettings.SetSetting(Parameter(parameters, "settingname"), Parameter(parameters, "settingvalue")));
                case "settings/openfolder":
                    return Ok(_clientSettings.OpenFolder());
                case "settings/openicip":
                    return Ok(_clientSettings.OpenIcip());
                case "settings/openfolderdialog":
                    return Ok(_clientSettings.OpenFolderDialog());
                default:
                    return new ApiResponse().Populate(404, "Unknown method " + apiMethod.Method);
            }
        }

        private static ApiResponse Ok(object body)
        {
            return new ApiResponse().Populate(200, "OK", body);
        }

        private static string Parameter(Dictionary<string, string> parameters, string name)
        {
            return parameters.TryGetValue(name, out var value) ? value : null;
        }

        private static List<int> Ids(JsonElement body)
        {
            return body.GetProperty("ids").EnumerateArray().Select(id => id.GetInt32()).ToList();
        }

        private static int? Id(JsonElement body)
        {
            return body.ValueKind == JsonValueKind.Object && body.TryGetProperty("id", out var id) ? id.GetInt32() : (int?)null;
        }
    }
}
