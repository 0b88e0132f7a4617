/*
 * Checks SR<SR>.GetString, which formats its arguments under the thread's current culture and
 * shortens over-long string arguments in place in the caller's array. It also checks that names
 * with no resource give null.
 */
using System.Globalization;
using System.Threading;
using Dorbefen.Resources;
using Xunit;

namespace Dorbefen.Tests
{
    /// <summary>
    /// A caller's resource class: the texts come from Dorbefen.Tests.resx, embedded under the test
    /// assembly's simple name.
    /// </summary>
    class SR : SR<SR>
    {
    }

    public class SRTests
    {
        [Fact]
        public void GetStringFormatsTheArgumentsWithTheCurrentCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a dot for thousands and a comma for decimals, so 1234.5 shows as
            // 1.234,50; the finally restores the culture for later tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("Bob has 1.234,50", SR.GetString("Total", "Bob", 1234.5));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GetStringCutsALongStringArgumentInTheCallersArray()
        {
            var args = new object[] { new string('a', 1025), 1 };
            var text = SR.GetString("Total", args);

            // 1025 characters exceed the 1024 limit, so the cut keeps 1021 and appends three dots,
            // making 1024 again.
            var cut = new string('a', 1021) + "...";
            Assert.Equal(cut, args[0]);
            Assert.StartsWith(cut + " has", text);
        }

        [Fact]
        public void GetStringKeepsAnArgumentOfExactlyTheLimit()
        {
            var arg = new string('a', 1024);
            var args = new object[] { arg, 1 };
            SR.GetString("Total", args);
            // Assert.Same shows that an argument at the limit stays the very same object.
            Assert.Same(arg, args[0]);
        }

        [Fact]
        public void AMissingNameGivesNull()
        {
            Assert.Null(SR.GetString("Missing"));
            Assert.Null(SR.GetString("Missing", "x"));
        }

        [Fact]
        public void GetObjectReturnsTheResource()
        {
            Assert.Equal("Hello", SR.GetObject("Greeting"));
            Assert.Equal("Hello", SR.GetString("Greeting"));
        }
    }
}
