/*
 * Builds the runtime Entity Framework Core metadata for GroupNetworkRange and maps it to the
 * NetworkRanges table. Create adds the entity type with its four properties, a primary key on DBID
 * and an index on GroupId. CreateForeignKey1 then ties GroupId to the DBID key of the principal
 * entity type it is given, with cascade delete. CreateAnnotations attaches the relational table
 * settings. CreateForeignKey1 looks up properties and keys by name, so Create must already have
 * run for both the declaring and the principal type. The disabled warnings cover locals that are
 * assigned but never read, such as index, and uses of obsolete members.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace drarenix.PCList.Database.CompiledModels
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class GroupNetworkRangeEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here cover the four AddProperty calls below, the single primary
            // key, the single unnamed index and the one foreign key that CreateForeignKey1 adds
            // later. Keep them in step with the members whenever one is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "drarenix.PCList.Classes.GroupNetworkRange",
                typeof(global::drarenix.PCList.Classes.GroupNetworkRange),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false,
                propertyCount: 4,
                navigationCount: 0,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // The database fills in DBID on insert. Because the sentinel is 0, an entity added
            // with DBID 0 is treated as having no key yet and the database assigns one, while an
            // entity added with DBID 7 is sent with 7. afterSaveBehavior Throw makes any change to
            // DBID after it has been saved an error.
            var dBID = runtimeEntityType.AddProperty(
                "DBID",
                typeof(int),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupNetworkRange).GetProperty("DBID", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupNetworkRange).GetField("<DBID>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                valueComparer: null,
                jsonValueReaderWriter: null,
                valueConverter: null,
                sentinel: 0);

            // Each property is found by reflection with DeclaredOnly, and its fieldInfo uses the
            // C# naming for an auto-property backing field. The lookups find nothing if a property
            // is moved to a base class or given an explicit field.
            var endIP = runtimeEntityType.AddProperty(
                "EndIP",
                typeof(string),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupNetworkRange).GetProperty("EndIP", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupNetworkRange).GetField("<EndIP>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                jsonValueReaderWriter: null);

            // GroupId is the foreign key column and the application sets it
            // (ValueGenerated.Never). EF treats a GroupId of 0 as not set.
            var groupId = runtimeEntityType.AddProperty(
                "GroupId",
                typeof(int),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupNetworkRange).GetProperty("GroupId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupNetworkRange).GetField("<GroupId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                valueComparer: null,
                jsonValueReaderWriter: null,
                valueConverter: null,
                sentinel: 0);

            // StartIP and EndIP are strings passed with no nullable argument, so both are mapped
            // as non-nullable, and neither has a value comparer or converter.
            var startIP = runtimeEntityType.AddProperty(
                "StartIP",
                typeof(string),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupNetworkRange).GetProperty("StartIP", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupNetworkRange).GetField("<StartIP>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                jsonValueReaderWriter: null);

            // DBID alone forms the primary key. A foreign key whose principal is this type finds
            // this key through FindKey on DBID, so the key must be in place before such a call.
            var key = runtimeEntityType.AddKey(
                new[] { dBID });
            runtimeEntityType.SetPrimaryKey(key);

            // Indexes GroupId, the column used by the foreign key. Passing name null makes the
            // index unnamed, which is what the unnamedIndexCount of 1 above counts.
            var index = runtimeEntityType.AddIndex(
                new[] { groupId },
                name: null);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Maps GroupId to the principal's DBID key. With unique false, many ranges can point
            // at one principal row, and Cascade deletes those ranges when that row is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("GroupId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("DBID") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Only TableName gets a value. Schema, view, SQL query and function name are all null,
            // so the type maps to the plain NetworkRanges table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "NetworkRanges");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
