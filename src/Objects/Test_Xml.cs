/*
 * Checks, with NUnit, that the two DTDs bundled for OBEX XML objects (folder listing and
 * capability object) come back as streams in three ways: from the parsers' Dtd properties, from
 * ObexXmlResolver.GetResource, and through the XmlResolver path of ResolveUri then GetEntity. The
 * tests fix how names are matched. GetResource accepts only a bare file name, while GetEntity maps
 * an absolute URI ending in a known name to its DTD, whatever its scheme or base. Unknown names
 * raise FileNotFoundException, and asking for a non-Stream type raises ArgumentException. Two
 * tests record the stock XmlUrlResolver's exceptions for comparison, and the last walks a folder
 * listing with XmlTextReader using this resolver.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using NUnit.Framework;
using Obtario.Obex.Objects;

namespace Obtario.Obex.Tests.Objects
{
    [TestFixture]
    public class Test_Xml
    {
        /// <summary>
        /// The helpers compare this many leading bytes against these opening lines. That works
        /// because the lines are plain ASCII, so the character count equals the UTF-8 byte count.
        /// </summary>
        private const string fbDtdFirstLine = "<!-- OBEX13.pdf, Folder Listing Objects 9.1.4.1 DTD Specification -->";
        private const string capDtdFirstLine = "<!-- OBEX13.pdf, 9.3.6 Capability Object DTD -->";
        /// <summary>
        /// A small folder listing whose DOCTYPE names the DTD the resolver must supply, and whose
        /// tabs become the Whitespace nodes in simpleFbXtrParse; editing this string means editing
        /// that walk.
        /// </summary>
        private const string fbExample = "<?xml version=\"1.0\"?><!DOCTYPE folder-listing SYSTEM \"obex-folder-listing.dtd\"><folder-listing version=\"1.0\">\t<parent-folder />\t<folder name=\"System\" created=\"19961103T141500Z\"/></folder-listing>";

        /// <summary>
        /// Identifies the folder listing DTD by its opening comment and its total size of 1288
        /// bytes. The stream must be positioned at its start, and reading Length needs a seekable
        /// stream.
        /// </summary>
        void AssertIsFbDtd( Stream s )
        {
            Assert.IsNotNull(s);
            string textToRead = fbDtdFirstLine;
            Byte[] buf = new byte[textToRead.Length];
            s.Read(buf,0,buf.Length);
            string actual = Encoding.UTF8.GetString(buf, 0, buf.Length);
            Assert.AreEqual(textToRead, actual);
            Assert.AreEqual(1288, s.Length);
        }
        /// <summary>
        /// Same check for the capability DTD, whose size is 1647 bytes; either size changes if the
        /// embedded DTD text is edited.
        /// </summary>
        void AssertIsCapDtd(Stream s)
        {
            Assert.IsNotNull(s);
            string textToRead = capDtdFirstLine;
            Byte[] buf = new byte[textToRead.Length];
            s.Read(buf, 0, buf.Length);
            string actual = Encoding.UTF8.GetString(buf, 0, buf.Length);
            Assert.AreEqual(textToRead, actual);
            Assert.AreEqual(1647, s.Length);
        }

        [Test]
        public void getFbDtd()
        {
            Stream s = ObexFolderListingParser.Dtd;
            AssertIsFbDtd( s );
        }

        [Test]
        public void getCapDtd()
        {
            Stream s = CapabilityObjectParser.Dtd;
            AssertIsCapDtd( s );
        }

        [Test]
        public void getRsrcFb()
        {
            // GetResource takes a bare DTD file name, the same form the DOCTYPE in fbExample uses.
            Stream s = ObexXmlResolver.GetResource("obex-folder-listing.dtd");
            AssertIsFbDtd(s);
        }

        /// <summary>
        /// A full URI is not matched by GetResource even when it ends in a known file name; the
        /// thrown message must be exactly "Unknown DTD.".
        /// </summary>
        [Test]
        [ExpectedException(typeof(FileNotFoundException), "Unknown DTD.")]
        public void getRsrcFbHttpUri()
        {
            Stream s = ObexXmlResolver.GetResource("http://example.com/dir1/obex-folder-listing.dtd");
            // Reached only if no exception is thrown, so a silent success fails the test.
            Assert.Fail("should have thrown!");
        }
        [Test]
        [ExpectedException(typeof(FileNotFoundException), "Unknown DTD.")]
        public void getRsrcFbFileUri()
        {
            Stream s = ObexXmlResolver.GetResource("file:///z:/dir1/dir2/obex-folder-listing.dtd");
            Assert.Fail("should have thrown!");
        }

        [Test]
        [ExpectedException(typeof(FileNotFoundException), "Unknown DTD.")]
        public void getRsrcNonExists()
        {
            Stream s = ObexXmlResolver.GetResource("test-example-notexists.dtd");
            Assert.Fail("should have thrown!");
        }

        [Test]
        public void useResolverFb()
        {
            // ResolveUri builds the URI and GetEntity must return the DTD as a Stream, the only
            // return type these tests show being accepted.
            XmlResolver res = new ObexXmlResolver();
            Stream s = (Stream)res.GetEntity(res.ResolveUri(null,
                "obex-folder-listing.dtd"), null, typeof(Stream));
            AssertIsFbDtd( s );
        }

        [Test]
        public void useResolverCap()
        {
            XmlResolver res = new ObexXmlResolver();
            Stream s = (Stream)res.GetEntity(res.ResolveUri(null,
                "obex-capability.dtd"), null, typeof(Stream));
            AssertIsCapDtd(s);
        }

        [Test]
        public void useResolverWHttpUriFb()
        {
            XmlResolver res = new ObexXmlResolver();
            Stream s = (Stream)res.GetEntity(res.ResolveUri(new Uri("http://example.com/dir1/dir2"),
                "obex-folder-listing.dtd"), null, typeof(Stream));
            AssertIsFbDtd(s);
        }

        [Test]
        public void useResolverWHttpUriCap()
        {
            XmlResolver res = new ObexXmlResolver();
            Stream s = (Stream)res.GetEntity(res.ResolveUri(new Uri("http://example.com/dir1/dir2"),
                "obex-capability.dtd"), null, typeof(Stream));
            AssertIsCapDtd(s);
        }

        [Test]
        public void useResolverRawHttpUriFb()
        {
            XmlResolver res = new ObexXmlResolver();
            // Skips ResolveUri and hands GetEntity an absolute http URI directly, so GetEntity
            // itself must map the URI to the DTD by its file name.
            Stream s = (Stream)res.GetEntity(new Uri(
                new Uri("http://example.com/dir1/dir2"),
                "obex-folder-listing.dtd"), null, typeof(Stream));
            AssertIsFbDtd(s);
        }
        [Test]
        public void useResolverRawFileUriFb()
        {
            XmlResolver res = new ObexXmlResolver();
            Stream s = (Stream)res.GetEntity(new Uri(
                new Uri("file:///z:/dir1/dir2/"), 
                "obex-folder-listing.dtd"), null, typeof(Stream));
            AssertIsFbDtd(s);
        }
        [Test]
        [ExpectedException(typeof( FileNotFoundException ), "Unknown DTD.")]
        public void useCapDtdResolver_Other()
        {
            XmlResolver res = new ObexXmlResolver();
            // A null return type must not mask the unknown name: the expected result is the
            // FileNotFoundException, not the ArgumentException of the next test.
            object s = res.GetEntity(res.ResolveUri(null,
                "freddy.dtd"), null, null);
        }

        [Test]
        [ExpectedException(typeof(System.ArgumentException), 
            "We only support returning the entity as type System.IO.Stream.")]
        public void useResolverFbTypeNonStream()
        {
            XmlResolver res = new ObexXmlResolver();
            // A known DTD requested as string is rejected with ArgumentException carrying the
            // exact message above.
            Stream s = (Stream)res.GetEntity(res.ResolveUri(null,
                "obex-folder-listing.dtd"), null, typeof(string));
        }

        [Test]
        [ExpectedException(typeof(FileNotFoundException))]
        public void fclUrlResolverFileUriNonExists()
        {
            // Stock resolver, for comparison: a missing file gives FileNotFoundException, which
            // needs that path not to exist on the machine.
            XmlResolver res = new XmlUrlResolver();
            Stream s = (Stream)res.GetEntity(
                new Uri("file:///C:/temp/not-exist.dtd"),null,typeof(System.IO.Stream));
        }
        [Test]
        [ExpectedException(typeof(WebException))]
        public void fclUrlResolverHttpUriNonExists()
        {
            // An http miss gives WebException here, whereas ObexXmlResolver uses
            // FileNotFoundException for unknown names. This needs no server on the local host
            // serving that path.
            XmlResolver res = new XmlUrlResolver();
            Stream s = (Stream)res.GetEntity(
                new Uri("http://127.0.0.1/temp/not-exist.dtd"),null,typeof(System.IO.Stream));
        }

        [Test]
        public void simpleFbXtrParse()
        {
            XmlTextReader r = new XmlTextReader(new StringReader(fbExample));
            // Any fetch of the DOCTYPE's obex-folder-listing.dtd goes through ObexXmlResolver
            // instead of the default resolver.
            r.XmlResolver = new ObexXmlResolver();
            Assert.IsTrue(r.Read());
            Assert.AreEqual(XmlNodeType.XmlDeclaration, r.NodeType);
            Assert.IsTrue(r.Read());
            Assert.AreEqual(XmlNodeType.DocumentType, r.NodeType);
            Assert.IsTrue(r.Read());
            Assert.AreEqual(XmlNodeType.Element, r.NodeType);
            Assert.AreEqual("folder-listing", r.Name);
            // version is the only attribute, so the second MoveToNextAttribute returns false.
            Assert.IsTrue(r.MoveToNextAttribute());
            Assert.AreEqual(XmlNodeType.Attribute, r.NodeType);
            Assert.AreEqual("version", r.Name);
            Assert.IsFalse(r.MoveToNextAttribute());
            // Calling Read while on an attribute moves on to the next node, here the tab after the
            // start tag, which XmlTextReader reports as Whitespace by default.
            Assert.IsTrue(r.Read());
            Assert.AreEqual(XmlNodeType.Whitespace, r.NodeType);
            Assert.IsTrue(r.Read());
            Assert.AreEqual(XmlNodeType.Element, r.NodeType);
            Assert.AreEqual("parent-folder", r.Name);
            // A self-closing element, so no EndElement node follows for it.
            Assert.IsTrue(r.IsEmptyElement);
            Assert.IsTrue(r.Read());
            Assert.AreEqual(XmlNodeType.Whitespace, r.NodeType);
            Assert.IsTrue(r.Read());
            Assert.AreEqual(XmlNodeType.Element, r.NodeType);
            Assert.AreEqual("folder", r.Name);
            // Attributes come in source order: name, then created.
            Assert.IsTrue(r.MoveToNextAttribute());
            Assert.AreEqual(XmlNodeType.Attribute, r.NodeType);
            Assert.AreEqual("name", r.Name);
            Assert.AreEqual("System", r.Value);
            Assert.IsTrue(r.MoveToNextAttribute());
            Assert.AreEqual(XmlNodeType.Attribute, r.NodeType);
            Assert.AreEqual("created", r.Name);
            Assert.AreEqual("19961103T141500Z", r.Value);
            Assert.IsFalse(r.MoveToNextAttribute());
            // folder is self-closing and nothing separates it from the end tag, so the next node
            // is the closing folder-listing.
            Assert.IsTrue(r.Read());
            Assert.AreEqual(XmlNodeType.EndElement, r.NodeType);
            Assert.AreEqual("folder-listing", r.Name);
            Assert.IsFalse(r.Read());
        }
    }
}
