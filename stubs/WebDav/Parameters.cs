// Stand-in for the WebDav client library (WebDav.Client); no registry here serves it.
// Parameter types of the requests, with only the members GardeLin's code sets.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace WebDav
{
    /// <summary>Settings of a WebDavClient.</summary>
    public class WebDavClientParams
    {
        /// <summary>Relative request paths are resolved against it.</summary>
        public Uri BaseAddress { get; set; }
        /// <summary>Sent as basic authentication.</summary>
        public System.Net.ICredentials Credentials { get; set; }
        /// <summary>Request timeout (HttpClient's default when null).</summary>
        public TimeSpan? Timeout { get; set; }
    }

    /// <summary>What a PROPFIND asks for.</summary>
    public enum PropfindRequestType
    {
        /// <summary>allprop, plus the custom properties as include.</summary>
        AllProperties,
        /// <summary>Only the custom properties.</summary>
        NamedProperties
    }

    /// <summary>A namespace declared on the request body: a prefix and its namespace, or the default namespace.</summary>
    public class NamespaceAttr
    {
        public NamespaceAttr(string defaultNamespace) : this("", defaultNamespace) { }
        public NamespaceAttr(string prefix, string @namespace) { Prefix = prefix; Namespace = @namespace; }
        public string Prefix { get; }
        public string Namespace { get; }
    }

    /// <summary>Parameters of Propfind. The Depth is 1 unless a "Depth" header is given.</summary>
    public class PropfindParameters
    {
        public PropfindRequestType RequestType { get; set; } = PropfindRequestType.AllProperties;
        public IReadOnlyCollection<XName> CustomProperties { get; set; } = new XName[0];
        public IReadOnlyCollection<NamespaceAttr> Namespaces { get; set; } = new NamespaceAttr[0];
        public IReadOnlyCollection<KeyValuePair<string, string>> Headers { get; set; } = new KeyValuePair<string, string>[0];
    }

    /// <summary>Parameters of PutFile: extra headers such as X-OC-MTime.</summary>
    public class PutFileParameters
    {
        public IReadOnlyCollection<KeyValuePair<string, string>> Headers { get; set; } = new KeyValuePair<string, string>[0];
    }

    /// <summary>Parameters of Proppatch.</summary>
    public class ProppatchParameters
    {
        public IDictionary<XName, string> PropertiesToSet { get; set; } = new Dictionary<XName, string>();
        public IReadOnlyCollection<NamespaceAttr> Namespaces { get; set; } = new NamespaceAttr[0];
    }
}
