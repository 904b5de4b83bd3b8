/*
 * Builds the Entity Framework Core runtime metadata for the CustomPropertyValue entity: four
 * mapped properties, an int primary key and a unique two-column index, plus the relational
 * annotations that map it to the CustomPropertyValues table. Create must be called first, against
 * a RuntimeModel; it returns the entity type that CreateAnnotations then decorates, and that
 * returned object is the only state the two methods share. Each property is read and written
 * through its auto-property backing field, which is found by reflection.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;

namespace drarenix.PCList.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class CustomPropertyValueEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts passed here must match what is added below: four properties, one key, no
            // foreign keys and one unnamed index. Snapshot tracking means EF keeps a copy of the
            // values loaded and compares it with the current values to find changes.
            var runtimeEntityType = model.AddEntityType(
                "drarenix.PCList.Classes.CustomPropertyValue",
                typeof(global::drarenix.PCList.Classes.CustomPropertyValue),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false,
                derivedTypesCount: 0,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.Snapshot,
                propertyCount: 4,
                namedIndexCount: 0,
                servicePropertyCount: 0,
                keyCount: 1,
                foreignKeyCount: 0,
                unnamedIndexCount: 1,
                triggerCount: 0);

            // DBID is generated when a row is added. With sentinel 0, a DBID of 0 counts as unset,
            // so the database supplies the value. Because afterSaveBehavior is Throw, changing
            // DBID on an entity that has already been saved makes the save throw. GetProperty is
            // null-forgiven, but GetField simply returns null if the backing field name does not
            // match.
            var dBID = runtimeEntityType.AddProperty(
                "DBID",
                typeof(int),
                propertyInfo: typeof(global::drarenix.PCList.Classes.CustomPropertyValue).GetProperty("DBID", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::drarenix.PCList.Classes.CustomPropertyValue).GetField("<DBID>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);

            // DeviceId is a plain int with no value generation, and no foreign key is declared for
            // it. The sentinel of 0 is the int default.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(int),
                propertyInfo: typeof(global::drarenix.PCList.Classes.CustomPropertyValue).GetProperty("DeviceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::drarenix.PCList.Classes.CustomPropertyValue).GetField("<DeviceId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0);

            var propertyId = runtimeEntityType.AddProperty(
                "PropertyId",
                typeof(int),
                propertyInfo: typeof(global::drarenix.PCList.Classes.CustomPropertyValue).GetProperty("PropertyId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::drarenix.PCList.Classes.CustomPropertyValue).GetField("<PropertyId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                sentinel: 0);

            // Value has no sentinel, unlike the three int properties.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::drarenix.PCList.Classes.CustomPropertyValue).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::drarenix.PCList.Classes.CustomPropertyValue).GetField("<Value>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            // The primary key is the single column DBID.
            var key = runtimeEntityType.AddKey(
                new[] { dBID });
            runtimeEntityType.SetPrimaryKey(key);

            // The unique index allows each device at most one value per property. For example, a
            // row with DeviceId 3 and PropertyId 7 can exist only once, so the database rejects a
            // second row with the same pair.
            var index = runtimeEntityType.AddIndex(
                new[] { deviceId, propertyId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Mapping is set by annotation: it goes to a named table, while function, SQL query and
        /// view stay null, so the entity is not mapped to any of those.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "CustomPropertyValues");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
