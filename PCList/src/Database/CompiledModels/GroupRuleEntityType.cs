/*
 * Builds the runtime Entity Framework Core metadata for GroupRule and maps it to the GroupRules
 * table. Create adds seven properties, including Field and Operator of the GroupRuleField and
 * GroupRuleOperator types and a nullable CustomPropertyId. It then makes DBID the primary key and
 * indexes GroupId. CreateForeignKey1 links GroupId to the principal type's DBID key with cascade
 * delete, and CreateAnnotations records the table mapping. Create must run for both entity types
 * before CreateForeignKey1, because that method finds properties and keys by name. The disabled
 * warnings cover assigned-but-unread locals such as customPropertyId and uses of obsolete members.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace drarenix.PCList.Database.CompiledModels
{
    /// <summary>
    /// EntityFrameworkInternal marks this class as internal Entity Framework Core API, so EF's
    /// internal-usage analyzer flags any direct reference to it from other code.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class GroupRuleEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // propertyCount 7 matches the seven AddProperty calls below. keyCount,
            // unnamedIndexCount and foreignKeyCount match the single DBID key, the single GroupId
            // index and the one foreign key from CreateForeignKey1. Change these counts together
            // with any member that is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "drarenix.PCList.Classes.GroupRule",
                typeof(global::drarenix.PCList.Classes.GroupRule),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false,
                propertyCount: 7,
                navigationCount: 0,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // The database assigns DBID on insert, with 0 as the unset value. A rule added with
            // DBID 0 gets its key from the database, while a rule added with DBID 12 is sent with
            // 12. Changing DBID after the rule has been saved throws.
            var dBID = runtimeEntityType.AddProperty(
                "DBID",
                typeof(int),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetProperty("DBID", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetField("<DBID>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                valueComparer: null,
                jsonValueReaderWriter: null,
                valueConverter: null,
                sentinel: 0);

            // CustomPropertyId is the only property declared nullable, through both int? and
            // nullable true. No sentinel is given, so null is its unset value. This metadata adds
            // no index or foreign key for it.
            var customPropertyId = runtimeEntityType.AddProperty(
                "CustomPropertyId",
                typeof(int?),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetProperty("CustomPropertyId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetField("<CustomPropertyId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                valueComparer: null,
                jsonValueReaderWriter: null,
                valueConverter: null);

            // Like every property here, Field is found by reflection with DeclaredOnly and the C#
            // auto-property backing field name. It must therefore stay an auto-property declared
            // on GroupRule itself for both lookups to succeed.
            var field = runtimeEntityType.AddProperty(
                "Field",
                typeof(global::drarenix.PCList.Classes.GroupRuleField),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetProperty("Field", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetField("<Field>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                valueComparer: null,
                jsonValueReaderWriter: null,
                valueConverter: null);
            // The sentinel is given in its stored form. EF converts the provider value 0 back into
            // a GroupRuleField value and treats that value as not set.
            field.SetSentinelFromProviderValue(0);

            // GroupId is the foreign key column and the application supplies it. Its sentinel is
            // 0, so a rule whose GroupId is still 0 counts as having no group set.
            var groupId = runtimeEntityType.AddProperty(
                "GroupId",
                typeof(int),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetProperty("GroupId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetField("<GroupId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                valueComparer: null,
                jsonValueReaderWriter: null,
                valueConverter: null,
                sentinel: 0);

            // Negate is a bool whose sentinel is false. To EF, a rule holding false looks the same
            // as one where Negate was never assigned.
            var negate = runtimeEntityType.AddProperty(
                "Negate",
                typeof(bool),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetProperty("Negate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetField("<Negate>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                jsonValueReaderWriter: null,
                sentinel: false);

            // The variable needs the @ prefix because operator is a C# keyword.
            var @operator = runtimeEntityType.AddProperty(
                "Operator",
                typeof(global::drarenix.PCList.Classes.GroupRuleOperator),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetProperty("Operator", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetField("<Operator>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                valueComparer: null,
                jsonValueReaderWriter: null,
                valueConverter: null);
            // As with Field, the sentinel is the Operator value whose stored form is 0.
            @operator.SetSentinelFromProviderValue(0);

            // Value is a string passed with no nullable argument, so it is mapped as non-nullable,
            // and it has no converter or value comparer.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::drarenix.PCList.Classes.GroupRule).GetField("<Value>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerValueComparer: null,
                jsonValueReaderWriter: null);

            // DBID alone is the primary key. A foreign key pointing at GroupRule would find it
            // through FindKey on DBID, so it must exist before such a call.
            var key = runtimeEntityType.AddKey(
                new[] { dBID });
            runtimeEntityType.SetPrimaryKey(key);

            // Indexes GroupId, the column the foreign key uses. Passing name null leaves the index
            // unnamed, which is what the unnamedIndexCount of 1 counts.
            var index = runtimeEntityType.AddIndex(
                new[] { groupId },
                name: null);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Ties GroupId to the principal's DBID key. unique false lets many rules share one
            // principal row, and Cascade removes a row's rules when that row is deleted.
            // FindProperty and FindKey both rely on Create having run for the two types.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("GroupId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("DBID") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Only TableName is given a value. The other relational annotations are null, so
            // GroupRule maps to the plain GroupRules table in the default schema rather than to a
            // view, SQL query or function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "GroupRules");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
