// Stand-in for the licence server that LicenseService (Logic) asks to validate or activate the licence key.
// It refuses every request, so the licence check stays in force. Listens on http://127.0.0.1:{port}, port from the
// first argument, else ISQM_LICENSE_PORT, else 5099.
// Contract (the request body is read by nobody; LicenseService sends the key it holds):
//   POST /validate   body {"licenseKey":"<guid>"}   -> 200 application/json {"valid":false,"message":"<reason>"}
//   POST /activate   body {"licenseKey":"<guid>"}   -> 200 application/json {"valid":false,"message":"<reason>"}
// "valid":true would mean accepted (validated / activated); this stand-in never answers it.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs.LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ISQM_LICENSE_PORT") ?? "5099";

            var app = WebApplication.CreateBuilder().Build();
            app.MapPost("/validate", () => Results.Json(new { valid = false, message = "Licence refused: the licence key is not valid." }));
            app.MapPost("/activate", () => Results.Json(new { valid = false, message = "Licence refused: the licence key cannot be activated." }));
            app.Run($"http://127.0.0.1:{port}");
        }
    }
}
