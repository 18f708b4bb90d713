/*
 * Checks that VersionXML reads a version list whose numbers are out of order and whose yes/no
 * flags are written in mixed case.
 */
using System.Linq;
using POPs_UpdateMiddleEast.Classes;
using Xunit;

namespace MEARunner.Tests
{
    public class VersionXMLTests
    {
        [Fact]
        public void ReadsVersionListOutOfOrderWithFlagsInAnyCase()
        {
            VersionXML versions = new VersionXML(
                "<Root>" +
                "<Version number=\"3\"><NewFeatures>Faster login</NewFeatures><HasMEA>no</HasMEA><HasSQLCHANGE>YES</HasSQLCHANGE><HasFiles>no</HasFiles></Version>" +
                "<Version number=\"7\"><NewFeatures>Kitchen display</NewFeatures><HasMEA>no</HasMEA><HasSQLCHANGE>no</HasSQLCHANGE><HasFiles>YES</HasFiles></Version>" +
                "<Version number=\"5\"><NewFeatures>Menu printing|Arabic receipts</NewFeatures><HasMEA>Yes</HasMEA><HasSQLCHANGE>no</HasSQLCHANGE><HasFiles>no</HasFiles></Version>" +
                "</Root>");

            Assert.Equal(7, versions.GetLastVersion());
            // The feature text is split on "|" into separate entries, in order.
            Assert.Equal(new[] { "Menu printing", "Arabic receipts" }, versions.GetVersionFeatures(5));
            // The range 3 to 7 yields 5 and 7, so the lower bound is left out and the upper one
            // kept; the result is sorted first because its order is not part of the check.
            Assert.Equal(new[] { 5, 7 }, versions.GetAllVersionsBetween(3, 7).OrderBy(v => v));
            Assert.True(versions.IsVersionHasMEA(5));
            Assert.False(versions.IsVersionHasMEA(3));
            Assert.True(versions.IsVersionHasSQL(3));
            Assert.False(versions.IsVersionHasSQL(5));
            Assert.True(versions.IsVersionHasFiles(7));
            Assert.False(versions.IsVersionHasFiles(5));
        }
    }
}
