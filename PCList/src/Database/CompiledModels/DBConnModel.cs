/*
 * Builds the Entity Framework Core runtime model for DBConn once and exposes it through Instance.
 * The static constructor creates an empty model and runs Initialize, either inline or on a
 * separate thread. It then finalizes the model and stores the result. Initialize registers nine
 * entity types, then adds the links between them, then attaches each type's annotations; each step
 * relies on objects made by the step before.
 */
using System;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using drarenix.PCList.Database;

#pragma warning disable 219, 612, 618
#nullable disable

namespace drarenix.PCList.Database.CompiledModels
{
    [DbContext(typeof(DBConn))]
    public class DBConnModel : RuntimeModel
    {
        /// <summary>
        /// True only when the AppContext switch exists and is set to true; a missing switch leaves
        /// it false, which selects the separate-thread path.
        /// </summary>
        private static readonly bool _useOldBehavior31751 =
            AppContext.TryGetSwitch("Microsoft.EntityFrameworkCore.Issue31751", out var enabled31751) && enabled31751;

        /// <summary>
        /// The runtime runs this once, before Instance is first read, so every caller shares one
        /// finished model.
        /// </summary>
        static DBConnModel()
        {
            var model = new DBConnModel();

            if (_useOldBehavior31751)
            {
                model.Initialize();
            }
            else
            {
                // The thread gets a 10 * 1024 * 1024 = 10,485,760-byte stack. Join blocks until
                // Initialize returns, so the model is complete before FinalizeModel runs.
                var thread = new Thread(model.Initialize, 10 * 1024 * 1024);
                thread.Start();
                thread.Join();
            }

            _instance = (DBConnModel)model.FinalizeModel();
        }

        private static DBConnModel _instance;
        public static IModel Instance => _instance;

        /// <summary>
        /// entityTypeCount is 9, matching the nine Create calls in Initialize.
        /// </summary>
        private DBConnModel()
            : base(skipDetectChanges: false, modelId: new Guid("47b31882-313c-4094-8795-1f2dd103107d"), entityTypeCount: 9, typeConfigurationCount: 0)
        {
        }

        private void Initialize()
        {
            var customPropertyDefinition = CustomPropertyDefinitionEntityType.Create(this);
            var customPropertyValue = CustomPropertyValueEntityType.Create(this);
            var deviceGroup = DeviceGroupEntityType.Create(this);
            var deviceGroupMembership = DeviceGroupMembershipEntityType.Create(this);
            var groupNetworkRange = GroupNetworkRangeEntityType.Create(this);
            var groupRule = GroupRuleEntityType.Create(this);
            var networkDevice = NetworkDeviceEntityType.Create(this);
            var networkDeviceCredentials = NetworkDeviceCredentialsEntityType.Create(this);
            var dBSetting = DBSettingEntityType.Create(this);

            // Both ends must already exist, so these calls come after every Create call. Each one
            // passes a type together with deviceGroup.
            GroupNetworkRangeEntityType.CreateForeignKey1(groupNetworkRange, deviceGroup);
            GroupRuleEntityType.CreateForeignKey1(groupRule, deviceGroup);

            CustomPropertyDefinitionEntityType.CreateAnnotations(customPropertyDefinition);
            CustomPropertyValueEntityType.CreateAnnotations(customPropertyValue);
            DeviceGroupEntityType.CreateAnnotations(deviceGroup);
            DeviceGroupMembershipEntityType.CreateAnnotations(deviceGroupMembership);
            GroupNetworkRangeEntityType.CreateAnnotations(groupNetworkRange);
            GroupRuleEntityType.CreateAnnotations(groupRule);
            NetworkDeviceEntityType.CreateAnnotations(networkDevice);
            NetworkDeviceCredentialsEntityType.CreateAnnotations(networkDeviceCredentials);
            DBSettingEntityType.CreateAnnotations(dBSetting);

            // Added last, after every entity type has its own annotations.
            AddAnnotation("ProductVersion", "10.0.10");
        }
    }
}
