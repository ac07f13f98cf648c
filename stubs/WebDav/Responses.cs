// Stand-in for the WebDav client library (WebDav.Client); no registry here serves it.
// Responses and the resources of a PROPFIND multistatus, with only the members GardeLin's code reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace WebDav
{
    /// <summary>The HTTP answer: status code and reason phrase.</summary>
    public class WebDavResponse
    {
        public WebDavResponse(int statusCode, string description) { StatusCode = statusCode; Description = description; }
        public int StatusCode { get; }
        public string Description { get; }
        public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;
        public override string ToString() => "WebDAV response - StatusCode: " + StatusCode + ", Description: " + Description;
    }

    /// <summary>Answer of a PROPFIND: the resources of the multistatus (empty when it failed).</summary>
    public class PropfindResponse : WebDavResponse
    {
        public PropfindResponse(int statusCode, string description, IReadOnlyCollection<WebDavResource> resources)
            : base(statusCode, description) { Resources = resources ?? new WebDavResource[0]; }
        public IReadOnlyCollection<WebDavResource> Resources { get; }
    }

    /// <summary>Answer of a PROPPATCH: the status of each property.</summary>
    public class ProppatchResponse : WebDavResponse
    {
        public ProppatchResponse(int statusCode, string description, IReadOnlyCollection<WebDavPropertyStatus> statuses)
            : base(statusCode, description) { PropertyStatuses = statuses ?? new WebDavPropertyStatus[0]; }
        public IReadOnlyCollection<WebDavPropertyStatus> PropertyStatuses { get; }
    }

    /// <summary>Answer of a GET: the body as a readable stream. Dispose releases the connection.</summary>
    public class WebDavStreamResponse : WebDavResponse, IDisposable
    {
        private readonly IDisposable owner;
        public WebDavStreamResponse(int statusCode, string description, Stream stream, IDisposable owner)
            : base(statusCode, description) { Stream = stream ?? Stream.Null; this.owner = owner; }
        public Stream Stream { get; }
        public void Dispose() { Stream.Dispose(); owner?.Dispose(); }
    }

    /// <summary>A resource listed by PROPFIND. Uri is the href as the server gave it (escaped).</summary>
    public class WebDavResource
    {
        public string Uri { get; internal set; }
        public bool IsCollection { get; internal set; }
        public bool IsHidden { get; internal set; }
        public DateTime? CreationDate { get; internal set; }
        public DateTime? LastModifiedDate { get; internal set; }
        public long? ContentLength { get; internal set; }
        public string ContentType { get; internal set; }
        public string ContentLanguage { get; internal set; }
        public string DisplayName { get; internal set; }
        public string ETag { get; internal set; }
        public IReadOnlyCollection<ActiveLock> ActiveLocks { get; internal set; } = new ActiveLock[0];
        public IReadOnlyCollection<WebDavProperty> Properties { get; internal set; } = new WebDavProperty[0];
        public IReadOnlyCollection<WebDavPropertyStatus> PropertyStatuses { get; internal set; } = new WebDavPropertyStatus[0];
    }

    /// <summary>An active lock reported in lockdiscovery.</summary>
    public class ActiveLock
    {
    }

    /// <summary>A property and its value (the element's text).</summary>
    public class WebDavProperty
    {
        public WebDavProperty(XName name, string value) { Name = name; Value = value; }
        public XName Name { get; }
        public string Value { get; }
    }

    /// <summary>The status a server gave for one property.</summary>
    public class WebDavPropertyStatus
    {
        public WebDavPropertyStatus(XName name, int statusCode, string description) { Name = name; StatusCode = statusCode; Description = description; }
        public XName Name { get; }
        public int StatusCode { get; }
        public string Description { get; }
        public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;
        public override string ToString() => "{ Name: " + Name + ", StatusCode: " + StatusCode + ", Description: " + Description + " }";
    }
}
