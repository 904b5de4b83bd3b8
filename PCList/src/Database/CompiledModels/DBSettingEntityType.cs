/*
 * Describes how the DBSetting class maps to the Settings table: its five columns, how each is read
 * and written, and its key. Create registers the type and its properties on the model and returns
 * the entity type. DBConnModel later passes that object to CreateAnnotations, so Create must run
 * first.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace drarenix.PCList.Database.CompiledModels
{
    [EntityFrameworkInternal]
    public class DBSettingEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "drarenix.PCList.Database.DBSetting",
                typeof(DBSetting),
                baseEntityType,
                propertyCount: 5,
                keyCount: 1);

            // ID is nullable and is filled by the database on insert. Throw makes saving a change
            // to it after the row exists an error. Each property is read and written through the
            // auto-property's backing field, found by reflection.
            var iD = runtimeEntityType.AddProperty("ID", typeof(int?), propertyInfo: typeof(DBSetting).GetProperty("ID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(DBSetting).GetField("<ID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), valueGenerated: ValueGenerated.OnAdd, afterSaveBehavior: PropertySaveBehavior.Throw);
            var name = runtimeEntityType.AddProperty("Name", typeof(string), propertyInfo: typeof(DBSetting).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(DBSetting).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // EF Core compares NumValue against 0m to decide whether a value was set, so a number
            // of 0 counts as unassigned.
            var numValue = runtimeEntityType.AddProperty("NumValue", typeof(decimal), propertyInfo: typeof(DBSetting).GetProperty("NumValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(DBSetting).GetField("<NumValue>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), sentinel: 0m);
            var type = runtimeEntityType.AddProperty("Type", typeof(DBSettingTypes), propertyInfo: typeof(DBSetting).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(DBSetting).GetField("<Type>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The same rule applies to the enum: a stored value of 0 counts as unset.
            type.SetSentinelFromProviderValue(0);
            var value = runtimeEntityType.AddProperty("Value", typeof(string), propertyInfo: typeof(DBSetting).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(DBSetting).GetField("<Value>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The key holds only ID, so ID alone identifies a row.
            var key = runtimeEntityType.AddKey(
                new[] { iD });
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // These null entries mean the type is not mapped to a function, a SQL query or a view,
            // and it uses the default schema. Only the table name is set.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name differs from the class name, so rows are read from and written to
            // Settings, not DBSetting.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Settings");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
