using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Core.Extensions
{
    public static class HostEnvironmentExtensions
    {
        /// <summary>
        /// Compares environment names with ordinal, case-sensitive equality, so "local" or "qa" do
        /// not match.
        /// </summary>
        public static bool IsLocalDev(this IHostEnvironment env) => env.EnvironmentName.Equals("Local");
        public static bool IsQA(this IHostEnvironment env) => env.EnvironmentName.Equals("QA");
    }
}
