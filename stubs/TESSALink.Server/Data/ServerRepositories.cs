// Part of the stand-in for the app's backend: the server's local database repositories, one per
// stored entity, as the app's bootstrap (PribeVio.TESSALink.Bootstrap ApplicationInitializer) registers them on the device.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Metrics;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Repositories.CouchbaseLite.Extensions;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.Dashboards;
using PribeVio.TESSALink.Model.Documents;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Export;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Reorders;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Roles;
using PribeVio.TESSALink.Model.ScheduledReports;
using PribeVio.TESSALink.Model.ScheduledExports;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.UnknownAssets;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Model.AddOns;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.ListStates;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.AssetLists;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.Model.CustomReports;
using PribeVio.TESSALink.Model;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;

namespace TESSALink.Server.Data
{
    public static class ServerRepositories
    {
        /// <summary>
        /// Every registered entity type with its projection type (the same type when it has none).
        /// </summary>
        public static List<(Type Entity, Type Projection)> Registered { get; } = new List<(Type, Type)>();

        public static void Register(IServiceCollection services)
        {
            Registered.Clear();
            Add<AddOn>(services);
            Add<Asset, AssetProjection>(services);
            Add<AssetLocationHistory>(services);
            Add<AssetList>(services);
            Add<AssetTemplate, AssetTemplateProjection>(services);
            Add<AttachmentLabel>(services);
            Add<Attribute>(services);
            Add<Category>(services);
            Add<CustomStatus>(services);
            Add<Document>(services);
            Add<EcoCircle>(services);
            Add<Form, FormProjection>(services);
            Add<FormTemplate>(services);
            Add<FormType>(services);
            Add<License>(services);
            Add<Location>(services);
            Add<Manufacturer>(services);
            Add<Metric>(services);
            Add<MyJob>(services);
            Add<MyJobTask>(services);
            Add<Reorder>(services);
            Add<ReorderContact>(services);
            Add<ReportOption>(services);
            Add<Role>(services);
            Add<ScheduledReport>(services);
            Add<Tag>(services);
            Add<Tenant, TenantProjection>(services);
            Add<TenantPreferences>(services);
            Add<Theme>(services);
            Add<User>(services);
            Add<UserPreferences>(services);
            Add<Workflow>(services);
            Add<WorkflowTemplate>(services);
            Add<ListState>(services);
            Add<ClientBranch>(services);
            Add<Change, ChangeProjection>(services);
            Add<SyncOptions>(services);
            Add<CertCheckFlag>(services);
            Add<Dashboard>(services);
            Add<DashboardResult>(services);
            Add<ExportedFile>(services);
            Add<ScheduledExport>(services);
            Add<UnknownAsset>(services);
            Add<AssetCheckInOut>(services);
            Add<HoseString>(services);
            Add<Pallet>(services);
            Add<WorkOrder>(services);
            // Server-only entities: on the device these are placeholders, here they hold the
            // change chains.
            Add<ServerBranch>(services);
            Add<DatabaseSnapshot>(services);
        }

        private static void Add<T>(IServiceCollection services) where T : DomainEntity, IAggregateRoot
        {
            services.AddCouchbaseLiteRepository<T>();
            Registered.Add((typeof(T), typeof(T)));
        }

        private static void Add<T, TProjection>(IServiceCollection services)
            where T : DomainEntity, IAggregateRoot
            where TProjection : DomainEntity, IAggregateRoot
        {
            services.AddCouchbaseLiteRepository<T, TProjection>();
            // The same scoped repository also answers for the entity type alone.
            services.AddScoped<IRepository<T>>(provider => provider.GetRequiredService<IRepository<T, TProjection>>());
            Registered.Add((typeof(T), typeof(TProjection)));
        }
    }
}
