/*
 * Lists fixed roles as an enum whose JSON form is an identifier string rather than the member name
 * or number. The StringEnumConverter attribute makes Newtonsoft.Json write each member as its
 * EnumMember Value, so stored or exchanged data holds that text and must match it exactly to map
 * back to a member.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Permissions
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Role
    {
        /// <summary>
        /// Underlying numbers follow declaration order, from LimitedUser = 0 to FracLog = 13, so
        /// reordering members changes any stored numbers while the JSON text stays the same;
        /// default(Role) is LimitedUser.
        /// </summary>
        [EnumMember(Value = "66420890-b1aa-4753-804d-e31c19d52b5c")]
        LimitedUser,
        [EnumMember(Value = "60e1ee63-9832-4693-8fbe-45ff2053c94f")]
        StandardUser,
        [EnumMember(Value = "6b293923-a47b-485a-adca-4051934a6c4f")]
        TenantAdministrator,
        [EnumMember(Value = "a638ab7c-478f-4613-b782-f75145eb9cc1")]
        AlertAndNotificationsAddOn,
        [EnumMember(Value = "998fd121-acd5-47ec-ae03-15f56d049eab")]
        AssetManagementAddOn,
        [EnumMember(Value = "5c932009-c6c5-41f7-a8c8-d0b2eb4d5fa9")]
        DocumentManagementAddOn,
        [EnumMember(Value = "6c94817c-bf06-454a-9f7e-789183791118")]
        SafetyAddOn,
        [EnumMember(Value = "c6338be2-2ba9-4106-a160-026946edb4e0")]
        LocationAndStatusManagementAddOn,
        [EnumMember(Value = "e9d094ec-50da-40b6-ac7b-501c4a33abc2")]
        HeadOfficeAddOn,
        [EnumMember(Value = "19f45acf-7040-4e34-91a9-ea5a8f7d0019")]
        EcoSystemAddOn,
        [EnumMember(Value = "3396d8f3-5a80-4b35-8bef-18728d2127c3")]
        PribeVioAdministrator,
        [EnumMember(Value = "1fa5c205-f93f-496e-8b6e-4711704c40d9")]
        CertBook,
        [EnumMember(Value = "f73f0cf3-f17c-4624-afdd-4d1b0b139b43")]
        CertPlan,
        [EnumMember(Value = "52b1a199-6f7f-4e7a-a1a0-4057c77df8f8")]
        FracLog
    }
}
