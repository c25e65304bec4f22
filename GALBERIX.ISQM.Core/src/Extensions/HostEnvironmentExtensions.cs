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

        /// <summary>
        /// The environments developers work in: Development and Local.
        /// </summary>
        public static bool IsDeveloperEnvironment(this IHostEnvironment env) => env.IsDevelopment() || env.IsLocalDev();

        /// <summary>
        /// Returns the configuration to use for the given app configuration info. Program.cs already adds
        /// Azure App Configuration outside Local, so the configuration is returned as it is; a null or empty
        /// info is accepted.
        /// </summary>
        public static IConfiguration Setup(this IConfiguration configuration, string appConfigInfo) => configuration;
    }
}
