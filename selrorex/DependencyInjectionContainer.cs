/*
 * Two extension methods fill a service collection, and Startup calls them in order: data services
 * first, then view models. Every data service is registered as a singleton, so once the provider
 * is built, each database class has one shared instance. View models mix singletons, which keep
 * their state between resolutions, with transients, which are created fresh on every request.
 */
using selrorex.Code;

using Microsoft.Extensions.DependencyInjection;

using System;

using selrorex.Services;

namespace selrorex
{
    public static class DependencyInjectionContainer
    {
        public static IServiceCollection ConfigureServices(this IServiceCollection services, Action<IServiceCollection> addPlatformServices = null)
        {
            // Platform registrations are added before the defaults below. When one service is
            // resolved, the last registration of an interface wins, so a platform callback cannot
            // replace these defaults for GetService.
            if (addPlatformServices != null)
                addPlatformServices(services);

            // Services
            services.AddSingleton<ISqLiteDatabase, SqLiteDatabase>();

            // Services
            services.AddSingleton<IServicesClient, ServicesClient>();

            // Services
            services.AddSingleton<IUserLoginDataBase, UserLoginDataBase>();

            // Services
            services.AddSingleton<IDataCommission, CommissionDatabase>();

            // Services
            services.AddSingleton<IDataCommissionObject, CommissionObjectDataBase>();

            // Services
            services.AddSingleton<ICustomerDatabase, CustomerDatabase>();

            // Services
            services.AddSingleton<IStoreDatabase, StoreDatabase>();

            // Services
            services.AddSingleton<IElementDatabase, ElementDatabase>();

            // Services
            services.AddSingleton<IQuestionDatabase, QuestionDatabase>();

            // Services
            services.AddSingleton<ISettingDatabase, SettingDatabase>();

            // Services
            services.AddSingleton<IMessageDatabase, MessageDatabase>();

            // Returns the same collection so the call can be chained with ConfigureViewModels.
            return services;
        }

        /// <summary>
        /// A transient view model such as CustomerListViewModel is new on each resolution.
        /// Singletons such as MessageListViewModel are shared, so the one Startup's message timer
        /// resolves is the same object every other GetService call gets.
        /// </summary>
        public static IServiceCollection ConfigureViewModels(this IServiceCollection services)
        {
            // View models
            services.AddSingleton<ViewModels.AboutProgramViewModel>();

            // View models
            services.AddSingleton<ViewModels.AddPictureViewModel>();

            // View models
            services.AddTransient<ViewModels.AboutViewModel>();

            // View models
            services.AddTransient<ViewModels.CustomerListViewModel>();

            // View models
            services.AddSingleton<ViewModels.MainViewModel>();

            // View models
            services.AddTransient<ViewModels.SyncViewModel>();

            // View models
            services.AddTransient<ViewModels.SettingsViewModel>();

            // View models
            services.AddTransient<ViewModels.StoreViewModel>();

            // View models
            services.AddTransient<ViewModels.AssemblyViewModel>();

            // View models
            services.AddTransient<ViewModels.QueryViewModel>();

            // View models
            services.AddTransient<ViewModels.StatViewModel>();

            // View models
            services.AddTransient<ViewModels.LogsViewModel>();

            // View models
            services.AddSingleton<ViewModels.FindObjectViewModel>();

            // View models
            services.AddSingleton<ViewModels.AddElementViewModel>();

            // View models
            services.AddSingleton<ViewModels.ProblemViewModel>();

            // View models
            services.AddSingleton<ViewModels.MessageViewModel>();

            // View models
            services.AddSingleton<ViewModels.MessageListViewModel>();

            // View models
            services.AddSingleton<ViewModels.LoginViewModel>();

            // Returns the same collection so the result can go straight to BuildServiceProvider.
            return services;
        }
    }
}
