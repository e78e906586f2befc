using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using App.Core;
using Seldevel.Utils;
using Xunit;

namespace Seldevel.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void IpMaskParsesPrefixAndDottedMasksAndContainsByNetwork()
        {
            var mask = IpMask.Parse("192.168.1.0/24");
            Assert.True(mask.Contains(IPAddress.Parse("192.168.1.77")));
            Assert.False(mask.Contains(IPAddress.Parse("192.168.2.1")));
            Assert.False(mask.Contains(IPAddress.Parse("::1")));
            Assert.True(IpMask.Parse("10.0.0.0/255.0.0.0").Contains(IPAddress.Parse("10.200.3.4")));
            Assert.True(mask.Equals(IpMask.Parse(mask.ToString())));
        }

        [Fact]
        public void IpMaskWithoutLengthIsOneHostAndTheWildcardHoldsAll()
        {
            var host = IpMask.Parse("10.1.2.3");
            Assert.True(host.Contains(IPAddress.Parse("10.1.2.3")));
            Assert.False(host.Contains(IPAddress.Parse("10.1.2.4")));
            var all = IpMask.Parse(IpMask.Parse("0.0.0.0/0").ToString());
            Assert.True(all.Contains(IPAddress.Parse("8.8.4.4")));
            Assert.False(IpMask.TryParse("not-an-address/8", out _));
            Assert.Throws<ArgumentException>(() => new IpMask(IPAddress.Parse("10.0.0.0"), 33));
        }

        [Fact]
        public void TimeSpanParserReadsUnitsWithAndWithoutSpace()
        {
            Assert.Equal(TimeSpan.FromMinutes(1.5), TimeSpanParser.TimeSpanFromString("1.5m"));
            Assert.Equal(TimeSpan.FromHours(2), TimeSpanParser.TimeSpanFromString(" 2 hours"));
            Assert.Equal(TimeSpan.FromDays(0.5), TimeSpanParser.TimeSpanFromString("0,5 d"));
            Assert.Equal(TimeSpan.FromSeconds(30), TimeSpanParser.TimeSpanFromString("30"));
            Assert.Equal(TimeSpan.Zero, TimeSpanParser.TimeSpanFromString("soon"));
        }

        [Fact]
        public void Base32RoundTripsBytesAndGuids()
        {
            var random = new Random(7);
            foreach (var length in new[] { 1, 5, 16, 33 })
            {
                var data = new byte[length];
                random.NextBytes(data);
                Assert.Equal(data, data.ToBase32().FromBase32());
            }
            var ones = Enumerable.Repeat((byte)0xFF, 16).ToArray();
            Assert.Equal(ones, ones.ToBase32().FromBase32());

            var guid = Guid.NewGuid().ToString();
            var encoded = EncodedIdConverter.Encode(guid);
            Assert.NotEqual(guid, encoded);
            Assert.Equal(guid, EncodedIdConverter.Decode(encoded));
            Assert.Equal(guid, EncodedIdConverter.Decode(new Guid(guid).ToBase32()));
        }

        [Fact]
        public void DateTimesFloorCeilAndRoundToWholePeriods()
        {
            var time = new DateTime(2010, 1, 1, 14, 7, 0, DateTimeKind.Utc);
            var five = TimeSpan.FromMinutes(5);
            Assert.Equal(new DateTime(2010, 1, 1, 14, 5, 0), time.FloorToWholePeriod(five));
            Assert.Equal(new DateTime(2010, 1, 1, 14, 10, 0), time.CeilToWholePeriod(five));
            Assert.Equal(new DateTime(2010, 1, 1, 14, 5, 0), time.RoundToWholePeriod(five));
            Assert.Equal(new DateTime(2010, 1, 1, 14, 10, 0), time.AddMinutes(1).RoundToWholePeriod(five));
            Assert.Equal(DateTimeKind.Utc, time.CeilToWholePeriod(five).Kind);
            Assert.Equal(time, DateTimeExtensions.FromUnixTime(time.ToUnixTime()));
        }

        [Fact]
        public async Task AsyncSignalReleasesWaitersUntilReset()
        {
            var signal = new AsyncSignal();
            var waiting = signal.WaitAsync();
            Assert.False(waiting.IsCompleted);
            signal.Set();
            await waiting.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.True(signal.WaitAsync().IsCompleted);
            signal.Reset();
            Assert.False(signal.WaitAsync().IsCompleted);
        }

        [Fact]
        public async Task AsyncLockWaitsForEnterAndRefusesWhenClosed()
        {
            var gate = new AsyncLock();
            Assert.False(await gate.WaitAsync(0));
            Assert.True(gate.TryEnter());
            Assert.True(await gate.WaitAsync(1000));
            Assert.False(await gate.WaitAsync(0));
            gate.Close();
            Assert.True(gate.IsClosed);
            Assert.False(gate.TryEnter());
            Assert.False(await gate.WaitAsync(0));
        }
    }
}
