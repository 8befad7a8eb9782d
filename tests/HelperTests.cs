using System;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace Tests
{
    public class HelperTests
    {
        [Fact]
        public void ScriptHelperShowsAndReadsTimeSpans()
        {
            var h = new ScriptEngine.JavascriptHelper();
            Assert.Equal("1h 30s", h.TimeSpanToDisplay(TimeSpan.FromSeconds(3630)));
            Assert.Equal("250ms", h.TimeSpanToDisplay(TimeSpan.FromMilliseconds(250)));
            Assert.Equal(TimeSpan.FromSeconds(90), h.TimeSpanFromString("90"));
            Assert.Equal(new TimeSpan(1, 2, 3, 4), h.TimeSpanFromString("1d 2h 3m 4s"));
            var span = new TimeSpan(0, 5, 12, 7, 500);
            Assert.Equal(span, h.TimeSpanFromString(h.TimeSpanToDisplay(span)));
            Assert.Throws<FormatException>(() => h.TimeSpanFromString("soon"));
        }

        [Fact]
        public void TraceFileCrcIsCrc32()
        {
            var crc = typeof(Utils.LatencyHelper).Assembly.GetType("CoreLib.ActionContext")
                .GetMethod("AllocateDirectory", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            Assert.Equal(0xCBF43926u, (uint)crc.Invoke(null, new object[] { Encoding.ASCII.GetBytes("123456789") }));
        }

        [Fact]
        public void StoredTimesRoundTripAsEpochMilliseconds()
        {
            var t = new DateTime(2024, 3, 1, 12, 34, 56, 789, DateTimeKind.Utc);
            Assert.Equal(t, Utils.ToolboxQueueDirectoryTable.BuildCondition(Utils.ToolboxQueueDirectoryTable.ViewOutline(t)));
            Assert.Equal(DateTime.UnixEpoch, Utils.ToolboxQueueDirectoryTable.BuildCondition(0L));
            var step = TimeSpan.FromMinutes(10);
            Assert.Equal(new DateTime(2024, 3, 1, 12, 40, 0, DateTimeKind.Utc), Utils.ToolboxQueueDirectoryTable.AllocateDirectory(t, step.Ticks));
            Assert.Equal(new DateTime(2024, 3, 1, 12, 30, 0, DateTimeKind.Utc), Helpers.DateTimeHelper.Normalize(t, step));
        }

        [Fact]
        public void AlertMasksMatchAddresses()
        {
            var mask = Utils.IPAddressMask.Parse("10.0.0.0/8, 192.168.1.5-192.168.1.9 172.16.*.*");
            Assert.True(mask.Test(IPAddress.Parse("10.200.3.4")));
            Assert.True(mask.Test(IPAddress.Parse("192.168.1.9")));
            Assert.True(mask.Test(IPAddress.Parse("172.16.250.1")));
            Assert.False(mask.Test(IPAddress.Parse("192.168.1.10")));
            Assert.False(mask.Test(IPAddress.IPv6Loopback));
            Assert.True(Utils.IPAddressMask.Parse(mask.ToString()).Test(IPAddress.Parse("10.0.0.1")));
            Assert.Equal(new[] { "192.168.1.77", "192.168.1.78" },
                Utils.AssemblyLoaderDirectoryTable.AllocateDirectory(IPAddress.Parse("192.168.1.77"), 2).Select(a => a.ToString()));
        }

        [Fact]
        public void TriggerFromStoredNumber()
        {
            Assert.Same(Seldevel.Alerts.ConditionStateTrigger.EachTimeAlertConditionsFail, Seldevel.Alerts.ConditionStateTrigger.GetFromValue(3));
            Assert.Same(Seldevel.Alerts.ConditionStateTrigger.WhenAlertConditionsStart, Seldevel.Alerts.ConditionStateTrigger.GetFromValue(99));
            Assert.DoesNotContain(Seldevel.Alerts.ConditionStateTrigger.AlwaysNotifyAction, Seldevel.Alerts.ConditionStateTrigger.Triggers());
            Assert.Equal(4, Seldevel.Alerts.ConditionStateTrigger.Triggers().Length);
        }

        [Fact]
        public void SmtpPasswordEncryptionRoundTrips()
        {
            var plain = Encoding.UTF32.GetBytes("secret");
            var enc = Utils.FunctionInvokerDirectoryTable.DisposeAddin(plain, "key");
            Assert.NotEqual(plain, enc);
            Assert.Equal(plain, Utils.FunctionInvokerDirectoryTable.ViewOutline(Utils.MethodScopeDirectoryTable.AllocateDirectory(Utils.MethodScopeDirectoryTable.QuoteDirectory(enc)), "key"));
        }
    }
}
