using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace WorkingHours
{
    /// <summary>
    /// Newtonsoft.Json writes these property names unchanged as JSON keys, so renaming one changes
    /// the serialized field.
    /// </summary>
    public class ICloudFile
    {
        public String fileChecksum { get; set; }
        public long size {get; set; }
        public String wrappingKey { get; set; }
        public String receipt { get; set; }
        public String referenceChecksum { get; set; }
        public String downloadURL { get; set; }
    }
}
