using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace Obtario.Obex.Objects
{
    /// <summary>
    /// Supplies the OBEX DTDs from the library's resources, found by the URI's last segment,
    /// so that reading OBEX XML objects goes to neither disk nor network.
    /// </summary>
    public class ObexXmlResolver : XmlResolver
    {
        /// <summary>
        /// The DTD of the given bare file name: "obex-folder-listing.dtd" or "obex-capability.dtd".
        /// </summary>
        public static Stream GetResource(string name)
        {
            Stream stream = typeof(ObexXmlResolver).Assembly.GetManifestResourceStream(name);
            if (stream == null) {
                throw new FileNotFoundException("Unknown DTD.");
            }
            return stream;
        }

        public override ICredentials Credentials
        {
            set { }
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            if (ofObjectToReturn != null && ofObjectToReturn != typeof(Stream)) {
                throw new ArgumentException("We only support returning the entity as type System.IO.Stream.");
            }
            return GetResource(absoluteUri.Segments.Last());
        }
    }

    public static class ObexFolderListingParser
    {
        public static Stream Dtd
        {
            get { return ObexXmlResolver.GetResource("obex-folder-listing.dtd"); }
        }
    }

    public static class CapabilityObjectParser
    {
        public static Stream Dtd
        {
            get { return ObexXmlResolver.GetResource("obex-capability.dtd"); }
        }
    }
}
