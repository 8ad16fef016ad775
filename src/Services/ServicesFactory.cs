using System;
using System.ComponentModel;
using System.Net.Http;
using Newtonsoft.Json;

namespace CalroMex.Services
{
    public static class ServicesFactory
    {
        public static UpdatesServiceClient CreateUpdatesService()
        {
            return new UpdatesServiceClient();
        }
    }

    public class UpdatesServiceClient
    {
        public event EventHandler<GetCurrentVersionCompletedEventArgs> GetCurrentVersionCompleted;

        public async void GetCurrentVersionAsync(string productName, string productId)
        {
            ProductVersionInfo result = null;
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var url = Constants.BaseApiAddress + "api/Updates/CurrentVersion?productName=" + Uri.EscapeDataString(productName) +
                        "&productId=" + Uri.EscapeDataString(productId);
                    result = JsonConvert.DeserializeObject<ProductVersionInfo>(await client.GetStringAsync(url));
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            GetCurrentVersionCompleted?.Invoke(this, new GetCurrentVersionCompletedEventArgs(result, error));
        }
    }

    public class GetCurrentVersionCompletedEventArgs : AsyncCompletedEventArgs
    {
        public GetCurrentVersionCompletedEventArgs(ProductVersionInfo result, Exception error) : base(error, false, null)
        {
            Result = result;
        }

        public ProductVersionInfo Result { get; }
    }

    public class ProductVersionInfo
    {
        [JsonConverter(typeof(Newtonsoft.Json.Converters.VersionConverter))]
        public Version CurrentVersion { get; set; }

        public string InstallerUrl { get; set; }
    }
}
