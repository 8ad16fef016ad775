using System;

namespace CalroMex.Services
{
    public static class Constants
    {
        public static string BaseApiAddress
        {
            get
            {
                var address = Environment.GetEnvironmentVariable("CALROMEX_API");
                if (string.IsNullOrEmpty(address))
                {
                    address = "http://localhost:5080/";
                }
                return address.EndsWith("/") ? address : address + "/";
            }
        }
    }
}
