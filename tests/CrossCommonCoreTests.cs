using System.Xml;
using Intel.DSA.CrossCommonCore.Controllers;
using Intel.DSA.CrossCommonCore.Models;
using Xunit;

namespace Tests
{
    public class CrossCommonCoreTests
    {
        [Fact]
        public void OsDetailsCollection_FindsByDsaIdAndIntelId()
        {
            var list = new OsDetailsCollection(new OsDetails { DsaId = "win10", IntelId = "33445", Name = "Windows 10" });
            // AddCollection merges the entries, so lookups find entries from both lists.
            list.AddCollection(new OsDetailsCollection(new OsDetails { DsaId = "win11", IntelId = "44556", Name = "Windows 11" }));

            Assert.Equal("Windows 10", list.FindByDsaId("win10").Name);
            Assert.Equal("Windows 11", list.FindByIntelId("44556").Name);
            // An unknown id gives null rather than an exception.
            Assert.Null(list.FindByDsaId("win7"));
            Assert.False(list.ContainsId("win7"));
        }

        [Fact]
        public void XmlController_ReadsValuesAndAttributes()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r><s> text </s><u>42</u><b enabled=\"true\">false</b><bad>x</bad></r>");
            var xml = new XmlController();

            Assert.True(xml.ReadStringValue(doc.SelectSingleNode("/r/s"), out string s));
            // Values are trimmed: " text " reads as "text".
            Assert.Equal("text", s);
            Assert.True(xml.ReadUintValue(doc.SelectSingleNode("/r/u"), out uint u));
            Assert.Equal(42u, u);
            Assert.False(xml.ReadUintValue(doc.SelectSingleNode("/r/bad"), out _));
            Assert.True(xml.ReadBoolValue(doc.SelectSingleNode("/r/b"), out bool b));
            // The return value reports that parsing worked; the value read is false.
            Assert.False(b);
            Assert.True(xml.ReadBoolAttribute(doc.SelectSingleNode("/r/b"), "enabled", out bool enabled));
            Assert.True(enabled);
            // A missing attribute returns false and sets the out value to the given default,
            // "none".
            Assert.False(xml.ReadStringAttribute(doc.SelectSingleNode("/r/b"), "missing", out string dflt, "none"));
            Assert.Equal("none", dflt);
        }
    }
}
