/*
 * Result outcomes whose EnumMember values give camel-case wire names, for example BadRequest
 * becomes "badRequest".
 */
using System.Runtime.Serialization;

namespace Access.Mobile.Platform.Enums
{
    public enum ResultStatus
    {
        [EnumMember(Value = "success")]
        Success,
        [EnumMember(Value = "error")]
        Error,
        [EnumMember(Value = "forbidden")]
        Forbidden,
        [EnumMember(Value = "cancelled")]
        Cancelled,
        [EnumMember(Value = "badRequest")]
        BadRequest,
        [EnumMember(Value = "notSupported")]
        NotSupported,
        [EnumMember(Value = "unknown")]
        Unknown
    }
}
