/*
 * Checks two derived LicenseInfor properties: which number LicenseCode reports, and which seat
 * counts make IsHaveAuthLicense true. The assembly attribute turns off parallel runs for all
 * tests, so those sharing databases and the installer log run one at a time.
 */
using Kingdee.DRAVEZA.MobAppSer.Buz;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LicenseInforTests
    {
        [Fact]
        public void LicenseCodeIsTheDongleNumberElseTheSoftwareNumber()
        {
            LicenseInfor licence = new LicenseInfor() { SoftWareNum = "SW-1" };
            Assert.Equal("SW-1", licence.LicenseCode);
            // Once SoftDogNo is set, it takes precedence over SoftWareNum.
            licence.SoftDogNo = "DOG-7";
            Assert.Equal("DOG-7", licence.LicenseCode);
        }

        [Fact]
        public void OnlySaleOrReportSeatsAuthorise()
        {
            // External-app seats do not authorise, even on trial. A sale or report count of 1
            // does, and -1 does not.
            Assert.False(new LicenseInfor() { LicenseMobileExterAppNum = 5, IsOnTrival = true }.IsHaveAuthLicense);
            Assert.True(new LicenseInfor() { LicenseMobileSaleAppNum = 1 }.IsHaveAuthLicense);
            Assert.True(new LicenseInfor() { LicenseMoblileRptAppNum = 1 }.IsHaveAuthLicense);
            Assert.False(new LicenseInfor() { LicenseMobileSaleAppNum = -1 }.IsHaveAuthLicense);
        }
    }
}
