/*
 * Checks that a list interlock publishes its cover type and numbered labels, built from the prefix
 * and count, under keys starting with "100.". It also checks that setMode raises exactly one
 * selection flag for a known label. Values are read back through DriverTests.value.
 */
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Host;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class ListTests
    {
        /// <summary>
        /// Reads selection flags 1 to 3 in order, matching the count of 3 passed to each interlock
        /// below.
        /// </summary>
        private static object[] selected(CPLLCSDKExtension driver)
        {
            return new[] { 1, 2, 3 }.Select(n => DriverTests.value(driver, "100.selected" + n)).ToArray();
        }

        [Fact]
        public void SetModeSelectsOneButtonOnTheOwner()
        {
            using CPLLCSDKExtension driver = DriverTests.start();
            CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock(driver, new SOLNOTECListButtonsDevice() { coverType = "list" }, "Input", 3);
            // Prefix "Input" with count 3 yields labels "Input 1" to "Input 3", numbered from one.
            Assert.Equal(new object[] { "list", "Input 1", "Input 2", "Input 3" }, new[] { "coverType", "label1", "label2", "label3" }.Select(k => DriverTests.value(driver, "100." + k)));
            list.setMode("Input 2");
            Assert.Equal("Input 2", list.Current);
            Assert.Equal(new object[] { false, true, false }, selected(driver));
        }

        [Fact]
        public void UnknownModeSelectsNone()
        {
            using CPLLCSDKExtension driver = DriverTests.start();
            CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock(driver, new SOLNOTECListButtonsDevice(), "Input", 3);
            list.setMode("Input 2");
            // An unknown label clears the earlier selection, leaving Current empty and every flag
            // false, not just leaving "Input 2" set.
            list.setMode("Input 9");
            Assert.Equal("", list.Current);
            Assert.Equal(new object[] { false, false, false }, selected(driver));
        }
    }
}
