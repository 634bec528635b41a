/*
 * Checks that a UTC time becomes the compact ISO 8601 ASCII form, with no separators and a
 * trailing "Z".
 */
using System;
using System.Text;
using NUnit.Framework;

namespace Obtario.Obex.Tests.Pdus
{
    [TestFixture]
    public class Test_HeaderConverter
    {
        [Test]
        public void timeUtcHasZ()
        {
            byte[] value = ObexHeaderConverter.DateTimeAsIso8601ByteSeq(
                new DateTime(2006, 5, 1, 10, 19, 0, DateTimeKind.Utc));
            Assert.AreEqual("20060501T101900Z", Encoding.ASCII.GetString(value));
        }
    }
}
