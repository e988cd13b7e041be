/*
 * Registers the business-layer repositories as scoped services and LanguageService as a singleton.
 * TryAdd leaves any earlier registration of the same type in place, so calling this method twice
 * changes nothing.
 */
using TORDALIN.Local.BLL.Service;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TORDALIN.Local.BLL
{
    public static class RegisterBLLExtentions
    {
        public static void AddRepositoryService(this IServiceCollection services)
        {
            services.TryAddScoped<SiteUserRepository>();
            services.TryAddScoped<SysSettingRepository>();
            services.TryAddScoped<MeterRepository>();
            services.TryAddScoped<PlaceRepository>();
            services.TryAddScoped<PlaceOverviewRepository>();
            services.TryAddScoped<ExtensionRepository>();

            // One LanguageService instance is shared by all scoped repositories.
            services.TryAddSingleton<LanguageService>();
            services.TryAddScoped<MQTTLogService>();
        }
    }
}
