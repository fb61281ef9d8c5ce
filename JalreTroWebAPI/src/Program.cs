/*
 * Configures and starts the web API host: it registers logging, application and infrastructure
 * services, permission policies, JSON and validation behaviour, Identity rules, SignalR, Hangfire
 * and configuration options, then builds the app. Before serving, it migrates or seeds the
 * database according to the configured tenant mode and loads recurring job definitions. Both steps
 * must finish before the request pipeline runs, and a database failure stops startup. The
 * middleware order set up afterwards decides what each request passes through: health checks,
 * HTTPS redirection, static files, localization, exception handling, routing, CORS, Swagger,
 * logging, tenancy, identity options and authentication, then controllers and the SignalR hub.
 */
using FluentValidation;
using FluentValidation.AspNetCore;
using Hangfire;
using Hangfire.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Infrastructure.SEP;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Models.ApplicationOptions;
using JalreTro.Infrastructure;
using JalreTro.Infrastructure.Common.Extensions;
using JalreTro.Infrastructure.Contracts.Persistence;
using JalreTro.Infrastructure.Contracts.WebAPI.WebAPI;
using JalreTro.Infrastructure.Extensions;
using JalreTro.Infrastructure.Services;
using JalreTro.WebAPI.Extensions;
using JalreTro.WebAPI.Filters;
using JalreTro.WebAPI.Helpers;
using JalreTro.WebAPI.Hubs;
using JalreTro.WebAPI.Managers;
using JalreTro.WebAPI.Middleware;
using JalreTro.WebAPI.Services;
using JalreTro.WebAPI.Services.HubServices;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace JalreTro.WebAPI;

internal class Program
{
    /// <summary>
    /// Main is async so that database initialization and recurring-job loading can be awaited
    /// before the host starts serving requests.
    /// </summary>
    private static async Task Main(string[] args)
    {
        // CreateBuilder loads the default configuration sources (appsettings files, environment
        // variables and the command-line args) that every later GetValue and GetConnectionString
        // call reads from.
        var builder = WebApplication.CreateBuilder(args);

        #region Services

        // Since .NET 7, distributed transactions work only on Windows and only after this opt-in;
        // without it, a TransactionScope that escalates to a distributed transaction throws
        // instead of enlisting the coordinator.
        if (OperatingSystem.IsWindows())
            System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;

        // Clearing the providers first means only the three providers added below receive log
        // output, so the Windows EventLog provider that CreateBuilder adds by default is dropped.
        builder.Logging.ClearProviders();
        builder.Logging.AddConsole();
        builder.Logging.AddDebug();
        builder.Logging.AddEventSourceLogger();

        // The application layer is registered before infrastructure, and infrastructure receives
        // the configuration and environment so its registrations can depend on settings and on the
        // hosting environment.
        builder.Services.AddApplication();
        builder.Services.AddInfrastructure(builder.Configuration,builder.Environment);

        // No health checks are registered in this file, so /health reports healthy as long as the
        // process can answer the request.
        builder.Services.AddHealthChecks();

        builder.Services.AddAppLocalization();
        builder.Services.AddAuthentication(builder.Configuration);



        #region Permission

        // Each policy passes only when the user has a claim of type "permissions" whose value
        // equals the given string exactly; claim values are compared ordinally, so case and
        // embedded spaces such as "COMPLETE MASTER" must match. Values follow
        // Module.Entity.ACTION, but the set is not a full grid: StockTakeCycleDocument has Add,
        // Edit and Delete but no View or Process policy, and WelroNiaSetup has no Process policy.
        // Endpoints refer to these by policy name, so renaming a policy breaks every endpoint that
        // refers to it.
        builder.Services.AddAuthorizationBuilder()
                        .AddPolicy("CanViewWelroNiaSetup", policy => policy.RequireClaim("permissions", "Integration.WelroNiaSetup.ACCESS"))
                        .AddPolicy("CanViewStockAdjustment", policy => policy.RequireClaim("permissions", "Integration.StockAdjustment.ACCESS"))
                        .AddPolicy("CanViewStockTake", policy => policy.RequireClaim("permissions", "Integration.StockTake.ACCESS"))
                        .AddPolicy("CanViewStockTakeCycle", policy => policy.RequireClaim("permissions", "Integration.StockTakeCycle.ACCESS"))
                        .AddPolicy("CanViewStockTransfer", policy => policy.RequireClaim("permissions", "Integration.StockTransfer.ACCESS"))
                        .AddPolicy("CanViewStockTransit", policy => policy.RequireClaim("permissions", "Integration.StockTransit.ACCESS"))
                        .AddPolicy("CanViewGoodReceiveNote", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveNote.ACCESS"))
                        .AddPolicy("CanViewGoodReceiveRecord", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveRecord.ACCESS"))
                        .AddPolicy("CanViewGoodReturnNote", policy => policy.RequireClaim("permissions", "Integration.GoodReturnNote.ACCESS"))
                        .AddPolicy("CanViewPurchaseRequisition", policy => policy.RequireClaim("permissions", "Integration.PurchaseRequisition.ACCESS"))
                        .AddPolicy("CanViewPurchaseOrder", policy => policy.RequireClaim("permissions", "Integration.PurchaseOrder.ACCESS"))
                        .AddPolicy("CanViewDeliveryOrder", policy => policy.RequireClaim("permissions", "Integration.DeliveryOrder.ACCESS"))
                        .AddPolicy("CanViewUser", policy => policy.RequireClaim("permissions", "Common.Users.ACCESS"))
                        .AddPolicy("CanViewUserGroup", policy => policy.RequireClaim("permissions", "Common.UserGroups.ACCESS"))
                        .AddPolicy("CanViewCompany", policy => policy.RequireClaim("permissions", "Common.Company.ACCESS"))
                        .AddPolicy("CanAddWelroNiaSetup", policy => policy.RequireClaim("permissions", "Integration.WelroNiaSetup.ADD"))
                        .AddPolicy("CanAddStockAdjustment", policy => policy.RequireClaim("permissions", "Integration.StockAdjustment.ADD"))
                        .AddPolicy("CanAddStockTake", policy => policy.RequireClaim("permissions", "Integration.StockTake.ADD"))
                        .AddPolicy("CanAddStockTakeCycle", policy => policy.RequireClaim("permissions", "Integration.StockTakeCycle.ADD"))
                        .AddPolicy("CanAddStockTakeCycleDocument", policy => policy.RequireClaim("permissions", "Integration.StockTakeCycleDocument.ADD"))
                        .AddPolicy("CanAddStockTransfer", policy => policy.RequireClaim("permissions", "Integration.StockTransfer.ADD"))
                        .AddPolicy("CanAddStockTransit", policy => policy.RequireClaim("permissions", "Integration.StockTransit.ADD"))
                        .AddPolicy("CanAddGoodReceiveNote", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveNote.ADD"))
                        .AddPolicy("CanAddGoodReceiveRecord", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveRecord.ADD"))
                        .AddPolicy("CanAddGoodReturnNote", policy => policy.RequireClaim("permissions", "Integration.GoodReturnNote.ADD"))
                        .AddPolicy("CanAddPurchaseRequisition", policy => policy.RequireClaim("permissions", "Integration.PurchaseRequisition.ADD"))
                        .AddPolicy("CanAddPurchaseOrder", policy => policy.RequireClaim("permissions", "Integration.PurchaseOrder.ADD"))
                        .AddPolicy("CanAddDeliveryOrder", policy => policy.RequireClaim("permissions", "Integration.DeliveryOrder.ADD"))
                        .AddPolicy("CanAddUser", policy => policy.RequireClaim("permissions", "Common.Users.ADD"))
                        .AddPolicy("CanAddUserGroup", policy => policy.RequireClaim("permissions", "Common.UserGroups.ADD"))
                        .AddPolicy("CanAddCompany", policy => policy.RequireClaim("permissions", "Common.Company.ADD"))
                        .AddPolicy("CanEditWelroNiaSetup", policy => policy.RequireClaim("permissions", "Integration.WelroNiaSetup.EDIT"))
                        .AddPolicy("CanEditStockAdjustment", policy => policy.RequireClaim("permissions", "Integration.StockAdjustment.EDIT"))
                        .AddPolicy("CanEditStockTake", policy => policy.RequireClaim("permissions", "Integration.StockTake.EDIT"))
                        .AddPolicy("CanEditStockTakeCycle", policy => policy.RequireClaim("permissions", "Integration.StockTakeCycle.EDIT"))
                        .AddPolicy("CanEditStockTakeCycleDocument", policy => policy.RequireClaim("permissions", "Integration.StockTakeCycleDocument.EDIT"))
                        .AddPolicy("CanEditStockTransfer", policy => policy.RequireClaim("permissions", "Integration.StockTransfer.EDIT"))
                        .AddPolicy("CanEditStockTransit", policy => policy.RequireClaim("permissions", "Integration.StockTransit.EDIT"))
                        .AddPolicy("CanEditGoodReceiveNote", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveNote.EDIT"))
                        .AddPolicy("CanEditGoodReceiveRecord", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveRecord.EDIT"))
                        .AddPolicy("CanEditGoodReturnNote", policy => policy.RequireClaim("permissions", "Integration.GoodReturnNote.EDIT"))
                        .AddPolicy("CanEditPurchaseRequisition", policy => policy.RequireClaim("permissions", "Integration.PurchaseRequisition.EDIT"))
                        .AddPolicy("CanEditPurchaseOrder", policy => policy.RequireClaim("permissions", "Integration.PurchaseOrder.EDIT"))
                        .AddPolicy("CanEditDeliveryOrder", policy => policy.RequireClaim("permissions", "Integration.DeliveryOrder.EDIT"))
                        .AddPolicy("CanEditUser", policy => policy.RequireClaim("permissions", "Common.Users.EDIT"))
                        .AddPolicy("CanEditUserGroup", policy => policy.RequireClaim("permissions", "Common.UserGroups.EDIT"))
                        .AddPolicy("CanEditCompany", policy => policy.RequireClaim("permissions", "Common.Company.EDIT"))
                        .AddPolicy("CanDeleteWelroNiaSetup", policy => policy.RequireClaim("permissions", "Integration.WelroNiaSetup.DELETE"))
                        .AddPolicy("CanDeleteStockAdjustment", policy => policy.RequireClaim("permissions", "Integration.StockAdjustment.DELETE"))
                        .AddPolicy("CanDeleteStockTake", policy => policy.RequireClaim("permissions", "Integration.StockTake.DELETE"))
                        .AddPolicy("CanDeleteStockTakeCycle", policy => policy.RequireClaim("permissions", "Integration.StockTakeCycle.DELETE"))
                        .AddPolicy("CanDeleteStockTakeCycleDocument", policy => policy.RequireClaim("permissions", "Integration.StockTakeCycleDocument.DELETE"))
                        .AddPolicy("CanDeleteStockTransfer", policy => policy.RequireClaim("permissions", "Integration.StockTransfer.DELETE"))
                        .AddPolicy("CanDeleteStockTransit", policy => policy.RequireClaim("permissions", "Integration.StockTransit.DELETE"))
                        .AddPolicy("CanDeleteGoodReceiveNote", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveNote.DELETE"))
                        .AddPolicy("CanDeleteGoodReceiveRecord", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveRecord.DELETE"))
                        .AddPolicy("CanDeleteGoodReturnNote", policy => policy.RequireClaim("permissions", "Integration.GoodReturnNote.DELETE"))
                        .AddPolicy("CanDeletePurchaseRequisition", policy => policy.RequireClaim("permissions", "Integration.PurchaseRequisition.DELETE"))
                        .AddPolicy("CanDeletePurchaseOrder", policy => policy.RequireClaim("permissions", "Integration.PurchaseOrder.DELETE"))
                        .AddPolicy("CanDeleteDeliveryOrder", policy => policy.RequireClaim("permissions", "Integration.DeliveryOrder.DELETE"))
                        .AddPolicy("CanDeleteUser", policy => policy.RequireClaim("permissions", "Common.Users.DELETE"))
                        .AddPolicy("CanDeleteUserGroup", policy => policy.RequireClaim("permissions", "Common.UserGroups.DELETE"))
                        .AddPolicy("CanDeleteCompany", policy => policy.RequireClaim("permissions", "Common.Company.DELETE"))
                        .AddPolicy("CanProcessStockAdjustment", policy => policy.RequireClaim("permissions", "Integration.StockAdjustment.PROCESS"))
                        .AddPolicy("CanProcessStockTake", policy => policy.RequireClaim("permissions", "Integration.StockTake.PROCESS"))
                        .AddPolicy("CanProcessStockTakeCycle", policy => policy.RequireClaim("permissions", "Integration.StockTakeCycle.PROCESS"))
                        .AddPolicy("CanProcessStockTransfer", policy => policy.RequireClaim("permissions", "Integration.StockTransfer.PROCESS"))
                        .AddPolicy("CanProcessStockTransit", policy => policy.RequireClaim("permissions", "Integration.StockTransit.PROCESS"))
                        .AddPolicy("CanProcessGoodReceiveNote", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveNote.PROCESS"))
                        .AddPolicy("CanProcessGoodReceiveRecord", policy => policy.RequireClaim("permissions", "Integration.GoodReceiveRecord.PROCESS"))
                        .AddPolicy("CanProcessGoodReturnNote", policy => policy.RequireClaim("permissions", "Integration.GoodReturnNote.PROCESS"))
                        .AddPolicy("CanProcessPurchaseRequisition", policy => policy.RequireClaim("permissions", "Integration.PurchaseRequisition.PROCESS"))
                        .AddPolicy("CanProcessPurchaseOrder", policy => policy.RequireClaim("permissions", "Integration.PurchaseOrder.PROCESS"))
                        .AddPolicy("CanProcessDeliveryOrder", policy => policy.RequireClaim("permissions", "Integration.DeliveryOrder.PROCESS"))

                        .AddPolicy("CanCompleteStockTake", policy => policy.RequireClaim("permissions", "Integration.StockTake.COMPLETE MASTER"))
                        .AddPolicy("CanAssignStockTake", policy => policy.RequireClaim("permissions", "Integration.StockTake.ASSIGN MASTER"))
                        .AddPolicy("CanAssignStockTakeDetails", policy => policy.RequireClaim("permissions", "Integration.StockTake.ASSIGN DETAILS"))
                        .AddPolicy("CanDeleteStockTakeDetails", policy => policy.RequireClaim("permissions", "Integration.StockTake.DELETE DETAILS"));

        #endregion

        // With the suppression set, non-nullable reference-type properties on request models are
        // not treated as implicitly required, so a missing string field binds as null instead of
        // failing model validation.
        builder.Services.AddControllers(options =>
        {
            //Provide backward compatibility to make required non nullable reference type as optional
            options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
        })
        .AddJsonOptions(options =>
        {
            //Convert enum to string when serialise
            options.JsonSerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());

            // The web defaults of System.Text.Json already use camel case; setting the policy here
            // keeps output names camel-cased even if the defaults change. Combined with the string
            // enum converter above, an enum value is written as its name, for example
            // "SingleTenant" rather than 0.
            options.JsonSerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
        });



        // Auto-validation runs the FluentValidation validators during model binding and writes
        // their failures into ModelState. Validators are discovered by scanning the assembly that
        // contains IApplicationDbContext, so a validator placed in another assembly is not picked
        // up.
        builder.Services.AddFluentValidationAutoValidation()
                        .AddFluentValidationClientsideAdapters()
                        .AddValidatorsFromAssemblyContaining<IApplicationDbContext>();



        // Because the automatic 400 response is turned off, a request with invalid ModelState
        // still reaches its action or filters, and that code must check ModelState itself to
        // reject bad input.
        builder.Services.Configure<ApiBehaviorOptions>(options =>
        {
            //Suppress default model state view, so an early response is return by our code
            options.SuppressModelStateInvalidFilter = true;
        });

        // FormOptions governs only how form and multipart bodies are parsed; the server's
        // request-body size limit is a separate setting.
        builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(x =>
        {
            // 1073741824 bytes is 2^30 (1 GiB), and it applies to the length of any single form
            // value.
            x.ValueLengthLimit = 1073741824;
            x.MultipartBodyLengthLimit = 1073741824L; // In case of multipart
        });

        builder.Services.AddSwaggerApi();

        builder.Services.AddCors(options =>
        {
            // SetIsOriginAllowed with a predicate that always returns true causes the response to
            // echo the caller's Origin header. CORS does not allow a wildcard origin together with
            // credentials, which is why a predicate is used rather than AllowAnyOrigin.
            options.AddPolicy("CorsPolicy",
                policyBuilder => policyBuilder.SetIsOriginAllowed((isOriginAllowed) => true)
                                               .AllowAnyHeader()
                                               .AllowAnyMethod()
                                               .AllowCredentials());
        });

        builder.Services.AddSignalR();

        #region SignalR

        // As a singleton, one TimerManager instance is shared by every request and hub connection
        // for the lifetime of the app, so any state it holds is shared across them.
        builder.Services.AddSingleton<TimerManager>();
        builder.Services.AddScoped<ISignalRContextInfoProvider, SignalRContextInfoProvider>();

        #endregion

        // Configure delegates run in registration order, so these values are applied after any
        // IdentityOptions configured inside AddInfrastructure or AddAuthentication and override
        // them. GetValue returns the type's default when a key is missing: a missing
        // RequiredLength gives 0, a missing bool gives false, and a missing
        // AllowedUserNameCharacters gives null.
        builder.Services.Configure<IdentityOptions>(options =>
        {
            options.User.AllowedUserNameCharacters = builder.Configuration.GetValue<string>("AppUserOptions:AllowedUserNameCharacters");
            options.User.RequireUniqueEmail = true;

            options.Password.RequiredLength = builder.Configuration.GetValue<int>("AppPasswordOptions:RequiredLength");
            options.Password.RequiredUniqueChars = builder.Configuration.GetValue<int>("AppPasswordOptions:RequiredUniqueChars");
            options.Password.RequireNonAlphanumeric = builder.Configuration.GetValue<bool>("AppPasswordOptions:RequireNonAlphanumeric");
            options.Password.RequireLowercase = builder.Configuration.GetValue<bool>("AppPasswordOptions:RequireLowercase");
            options.Password.RequireUppercase = builder.Configuration.GetValue<bool>("AppPasswordOptions:RequireUppercase");
            options.Password.RequireDigit = builder.Configuration.GetValue<bool>("AppPasswordOptions:RequireDigit");

            options.Lockout.AllowedForNewUsers = builder.Configuration.GetValue<bool>("AppLockoutOptions:AllowedForNewUsers");
            options.Lockout.MaxFailedAccessAttempts = builder.Configuration.GetValue<int>("AppLockoutOptions:MaxFailedAccessAttempts");
            // The configured number is read as minutes; for example, 15 produces a 15-minute
            // lockout after MaxFailedAccessAttempts failures.
            options.Lockout.DefaultLockoutTimeSpan = TimeSpan.FromMinutes(builder.Configuration.GetValue<double>("AppLockoutOptions:DefaultLockoutTimeSpan"));

            options.SignIn.RequireConfirmedAccount = builder.Configuration.GetValue<bool>("AppUserOptions:RequireConfirmedAccount");

        });


        // The handler and ProblemDetails registrations take effect only because
        // UseExceptionHandler is added to the pipeline later.
        builder.Services.AddExceptionHandler<BpExceptionHandler>();
        builder.Services.AddProblemDetails();


        #region Hangfire

        // Hangfire job storage always uses the "MultiTenantSharedDbConnection" connection string,
        // whatever tenant mode is configured, so that connection must be valid even in
        // single-tenant setups.
        builder.Services.AddHangfire(configuration => 
            configuration
                .SetDataCompatibilityLevel(CompatibilityLevel.Version_180)
                .UseSimpleAssemblyNameTypeSerializer()
                .UseRecommendedSerializerSettings()
                .UseSqlServerStorage(builder.Configuration.GetConnectionString("MultiTenantSharedDbConnection"))
            );
 
        // Add the processing server as IHostedService
        builder.Services.AddHangfireServer();

        // The job service is scoped, so it has to be resolved from a created scope, as the startup
        // code below does.
        builder.Services.AddScoped<IRecurringJobService, RecurringJobService>();

        builder.Services.AddHostedService<JobConfigurationWatcher>();

        #endregion

        #region SEP 服务注册

        // 加载独立的 SEP 配置文件
        builder.Configuration.AddJsonFile("sepsettings.json", optional: true, reloadOnChange: true);

        // 注册 SEP 配置选项
        builder.Services.Configure<SepOptions>(builder.Configuration.GetSection("SepOptions"));

        // 注册 SEP 配置服务
        builder.Services.AddTransient<ISepOptionsService, SepOptionsService>();

        #endregion

        #endregion

        // Configuration sources added before this call, including the SEP JSON file above, are
        // part of the built configuration, and no more services can be registered after Build.
        var app = builder.Build();

        // The logger is taken from the root provider so that startup steps can log before any
        // request scope exists.
        var logger = app.Services.GetRequiredService<ILogger<Program>>();

        MSDTCHelper.EnsureMsdtcIsRunningAndAuto(logger);    


        #region Auto Create Database

        // Creating a scope lets scoped services, such as a database context, be resolved outside a
        // request; the scope is disposed once initialization ends.
        using (var scope = app.Services.CreateScope())
        {
            var services = scope.ServiceProvider;

            try
            {
                // Enum values are parsed from their configured names. A missing key yields the
                // enum's zero value, and a value matching neither case below skips database
                // initialization without any error.
                var tenantMode = builder.Configuration.GetValue<TenantMode>("AppOptions:AppTenantOptions:TenantMode");
                var dataIsolationStrategy = builder.Configuration.GetValue<DataIsolationStrategy>("AppOptions:AppTenantOptions:DataIsolationStrategy");

                #region Migrate & Seed Database

                var dbInitializerService = services.GetRequiredService<IDatabaseInitializerService>();

                switch (tenantMode)
                {
                    case TenantMode.SingleTenant:

                        await dbInitializerService.CreateSingleTenantDatabase();

                        break;
                    case TenantMode.MultiTenant:

                        // In multi-tenant mode, the data isolation strategy is passed through so
                        // the initializer can decide how tenant databases are prepared.
                        await dbInitializerService.InitializeMultiTenantDatabase(dataIsolationStrategy);

                        break;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // When an inner exception exists, its message is appended to the outer one after "
                // - ", so a wrapped database error shows both messages on one log line.
                string errorMessage = string.IsNullOrEmpty(ex!.InnerException?.ToString()) ? ex.Message : ex?.Message + " - " + ex!?.InnerException?.Message;
                logger.LogError(ex, "An error occurred while migrating or seeding the database.| " + errorMessage);
                // Rethrowing ends Main before the pipeline is configured, so the app does not
                // start serving requests against an unmigrated or unseeded database.
                throw;
            }
        }

        #endregion

        #region Configure HTTP request pipeline

        // Health checks sit first in the pipeline, so /health is answered before HTTPS
        // redirection, tenancy and authentication run.
        app.UseHealthChecks("/health");

        app.UseHttpsRedirection();
        app.UseStaticFiles();

        //Localization API Support
        app.UseAppLocalization();

        // Only exceptions thrown by middleware registered after this point reach the handler;
        // failures in static files or localization above it are not caught.
        app.UseExceptionHandler();

        // CORS must sit between routing and the authentication and tenancy middleware, so that
        // preflight requests receive CORS headers before any auth check can reject them.
        app.UseRouting();

        app.UseCors("CorsPolicy");

        app.UseSwaggerApi();

        // These four middlewares run in this order for every routed request, so logging sees
        // requests before tenancy is resolved, and authentication runs after both tenancy and
        // identity options are in place.
        app.UseAPILog();
        app.UseMultiTenancy();
        app.UseIdentityOptions();
        app.UseAuth();

        //https://docs.hangfire.io/en/latest/configuration/using-dashboard.html
        app.UseHangfireDashboard("/hangfire", new DashboardOptions()
        {

            Authorization = [new HangfireAuthorizationFilter()]
        },null);


        // Jobs are loaded after Build, when Hangfire storage is available, and before Run, so the
        // recurring definitions are in place before the processing server starts picking up work.
        using (var scope = app.Services.CreateScope())
        {
            var recurringJobService = scope.ServiceProvider.GetRequiredService<IRecurringJobService>();
            await recurringJobService.LoadAndUpdateJobsFromConfigAsync();
        }

        app.MapControllers();
        // The hub is reached at /Hubs/DashboardHub, and clients must use that exact path.
        app.MapHub<DashboardHub>("Hubs/DashboardHub");
        #endregion

        // Run blocks until the host shuts down, so nothing after it executes while the app is
        // serving.
        app.Run();

    }
}
