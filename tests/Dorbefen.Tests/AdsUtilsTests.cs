/*
 * Checks the AdsUtils distinguished-name helpers against fixed names. It covers canonical names
 * read root first, parent and leaf extraction, leaf insertion, RDN escaping and LDAP path
 * building. A boolean argument chooses whether escapes such as the backslash before a comma stay
 * in the result.
 */
using System;
using HostStub;
using Microsoft.Win32;
using Xunit;

namespace Dorbefen.Tests
{
    /// <summary>
    /// The distinguished-name helpers, through the ADSI Pathname object of the host stand-in.
    /// </summary>
    public class AdsUtilsTests
    {
        const string Bob = "CN=Bob,OU=Sales,DC=corp,DC=com";
        /// <summary>
        /// The backslash escapes the comma inside the value, so the name still has four components;
        /// it tests the escaped and unescaped output of the helpers.
        /// </summary>
        const string Smith = @"CN=Smith\, John,OU=Sales,DC=corp,DC=com";

        /// <summary>
        /// xUnit builds a new instance for each test, so Hooks.Install runs before every test
        /// method.
        /// </summary>
        public AdsUtilsTests()
        {
            Hooks.Install();
        }

        [Fact]
        public void GetCanonicalNameGivesTheValuesRootFirst()
        {
            Assert.Equal("com/corp/Sales/Bob", AdsUtils.GetCanonicalName(Bob, false));
            // With true the escape stays as Smith\, John; the next line passes false and gets the
            // plain comma.
            Assert.Equal(@"com/corp/Sales/Smith\, John", AdsUtils.GetCanonicalName(Smith, true));
            Assert.Equal("com/corp/Sales/Smith, John", AdsUtils.GetCanonicalName(Smith, false));
        }

        [Fact]
        public void GetParentDropsTheLeafAndKeepsTheEscapes()
        {
            Assert.Equal("OU=Sales,DC=corp,DC=com", AdsUtils.GetParent(Bob));
            // The escaped comma sits inside the parent's first component, and GetParent keeps it
            // without taking a flag.
            Assert.Equal(@"OU=Smith\, John,DC=com", AdsUtils.GetParent(@"CN=Bob,OU=Smith\, John,DC=com"));
        }

        [Fact]
        public void GetLeafElementAndGetLeafValue()
        {
            Assert.Equal("CN=Bob", AdsUtils.GetLeafElement(Bob, false));
            Assert.Equal("Bob", AdsUtils.GetLeafValue(Bob, false));
            Assert.Equal(@"CN=Smith\, John", AdsUtils.GetLeafElement(Smith, true));
            Assert.Equal("CN=Smith, John", AdsUtils.GetLeafElement(Smith, false));
            Assert.Equal(@"Smith\, John", AdsUtils.GetLeafValue(Smith, true));
            Assert.Equal("Smith, John", AdsUtils.GetLeafValue(Smith, false));
        }

        [Fact]
        public void AddLeafElementPutsTheLeafFirst()
        {
            Assert.Equal(Bob, AdsUtils.AddLeafElement("OU=Sales,DC=corp,DC=com", "CN=Bob", false));
            Assert.Equal(Smith, AdsUtils.AddLeafElement("OU=Sales,DC=corp,DC=com", @"CN=Smith\, John", true));
        }

        [Fact]
        public void GetEscapedRdnEscapesTheValue()
        {
            Assert.Equal(@"CN=Smith\, John", AdsUtils.GetEscapedRdn("CN=Smith, John"));
        }

        [Fact]
        public void GetAdsPathBuildsAnLdapPath()
        {
            // A lowercase ldap scheme comes back as LDAP, and a given port stays after the host.
            Assert.Equal("LDAP://dc1.corp.com/" + Bob, AdsUtils.GetAdsPath(new Uri("ldap://dc1.corp.com"), Bob));
            Assert.Equal("LDAP://dc1.corp.com:636/" + Bob, AdsUtils.GetAdsPath(new Uri("LDAP://dc1.corp.com:636"), Bob));
        }

        [Fact]
        public void GetAdsPathRejectsANullUriAndOtherSchemes()
        {
            Assert.Throws<ArgumentNullException>(() => AdsUtils.GetAdsPath(null, Bob));
            Assert.Throws<ArgumentException>(() => AdsUtils.GetAdsPath(new Uri("http://dc1.corp.com"), Bob));
        }
    }
}
