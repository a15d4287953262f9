using System;

namespace Access.Mobile.Platform.Models
{
    /// <summary>
    /// One stored value; Id is its key.
    /// </summary>
    public class LocalData
    {
        public string Id { get; set; }
        public string Data { get; set; }
        public DateTimeOffset DateTime { get; set; }
    }
}
