/*
 * Sets up the generated Swagger documentation, with one document for each API version that the
 * version explorer reports, XML comments, and a header-based token scheme. AddTokenHeaderOperator
 * runs once per operation and attaches that scheme only where CommonHelper.NeedUserToken accepts
 * the route's relative path, so the token field appears only on endpoints that ask for it. Both
 * classes refer to the scheme by the name "User token", so the two strings must stay equal.
 */
using TORDALIN.Local.BLL.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TORDALIN.Local.Web
{
    /// <summary>
    /// Operator of swagger
    /// </summary>
    public class AddTokenHeaderOperator : IOperationFilter
    {
        /// <summary>
        /// Add web header and value to the interface
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="context"></param>
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // This is the same helper the request middleware calls; here it receives the
            // description's relative path instead of a live request path.
            if (CommonHelper.NeedUserToken(context.ApiDescription.RelativePath))
            {
                operation.Security.Add(new OpenApiSecurityRequirement()
                {
                    {
                        new OpenApiSecurityScheme{
                              // This Id must match the name given to AddSecurityDefinition in
                              // Configure, or the requirement references a scheme that does not
                              // exist.
                              Reference = new OpenApiReference
                              {
                                 Type=ReferenceType.SecurityScheme,
                                 Id="User token"
                              }
                        },
                        new string[]{ }
                    }
                });
            }
        }
    }
    public class ConfigureSwaggerOptions : IConfigureOptions<SwaggerGenOptions>
    {
        readonly IApiVersionDescriptionProvider provider;

        public ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider)
        {
            this.provider = provider;
        }

        public void Configure(SwaggerGenOptions options)
        {
            foreach (var description in provider.ApiVersionDescriptions)
            {
                options.SwaggerDoc(description.GroupName, CreateInfoForApiVersion(description));
            }

            // When two actions share a route and method, the first description is kept and
            // generation does not fail.
            options.ResolveConflictingActions(apiDescriptions => apiDescriptions.First());
            options.OperationFilter<AddTokenHeaderOperator>();

            // The XML documentation file is expected next to the binary and named after the
            // executing assembly.
            string xmlFile = $"{Assembly.GetExecutingAssembly().GetName().Name}.xml";
            string xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
            options.IncludeXmlComments(xmlPath);


            // Declares an API-key scheme read from a header named token; operations opt in through
            // AddTokenHeaderOperator.
            options.AddSecurityDefinition("User token", new OpenApiSecurityScheme()
            {
                In = ParameterLocation.Header,
                Description = "Please insert the token from user login result",
                Name = "token",
                Type = SecuritySchemeType.ApiKey
            });
        }

        static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
        {
            var info = new OpenApiInfo()
            {
                Version = description.ApiVersion.ToString(),
                Title = "TORDALIN Local Server API",
                TermsOfService = new Uri("https://www.vendor.example"),
            };

            // Description starts out null, so for a deprecated version the text begins with the
            // leading space of the appended note.
            if (description.IsDeprecated)
            {
                info.Description += " This API version has been deprecated.";
            }

            return info;
        }
    }
}
