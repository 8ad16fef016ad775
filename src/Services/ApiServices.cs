using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using CalroMex.Models;
using CalroMex.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalroMex.Services
{
    public class ApiServices
    {
        private readonly HttpClient _Client = new HttpClient(new HttpClientHandler { CookieContainer = AccountPageViewModel.CookieJar });

        public async Task<bool> RegisterUserAsync(string email, string password, string confirmPassword)
        {
            var model = new RegisterBindingModel { Email = email, Password = password, ConfirmPassword = confirmPassword };
            var response = await _Client.PostAsync(Constants.BaseApiAddress + "api/Account/Register", Json(model));
            return response.IsSuccessStatusCode;
        }

        public async Task<string> LoginAsync(string username, string password)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", username },
                { "password", password }
            });
            var response = await _Client.PostAsync(Constants.BaseApiAddress + "Token", form);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var token = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"];
            _Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return token;
        }

        public async Task<bool> ClaimDeviceAsync(string deviceIdentifier)
        {
            var response = await _Client.PostAsync(Constants.BaseApiAddress + "api/Account/ClaimDevice", Json(new { DeviceIdentifier = deviceIdentifier }));
            return response.IsSuccessStatusCode;
        }

        public async Task ForgotPasswordAsync(string email)
        {
            await _Client.PostAsync(Constants.BaseApiAddress + "api/Account/ForgotPassword", Json(new { Email = email }));
        }

        private static StringContent Json(object value)
        {
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }
    }
}
