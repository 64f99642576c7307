using System;
using System.Collections;
using System.IO;
using System.Linq;
using Mvc.Core.API.Control;
using Mvc.Core.API.Control.Attributes;
using Mvc.Core.API.Core.Container;
using Mvc.Core.API.Types.Allocation;
using Mvc.Core.Implementation.Container;
using NicIdentification.Api.Data;
using NicIdentification.Imp;
using Types.Extensions.Arrays;
using Types.Extensions.String;
using VersionChecker;
using Xunit;

namespace Base.Tests
{
    public class TypesExtensionsTests
    {
        [Fact]
        public void HexAndNumberConversions()
        {
            Assert.Equal("00AB10FF", new byte[] { 0x00, 0xAB, 0x10, 0xFF }.ToHexStringFlat());
            Assert.Equal(new byte[] { 0x00, 0xAB, 0x10, 0xFF }, "00ab10FF".FromHexString().ToArray());
            Assert.Equal(0x1Fu, "0x1F".HexToUint());
            Assert.Equal(10u, "10".ToUint());
            Assert.Equal(0xA0u, "A0".ToUint());
            Assert.Throws<ArgumentException>(() => "ABC".FromHexString().ToArray());
        }

        [Fact]
        public void CStyleFormatWithStringsAndBraces()
        {
            Assert.Equal("name=abc, n=5", "name=%s, n=%d".FromCStyleFormat("abc", 5));
            Assert.Equal("{ 5 }", "{ %d }".FromCStyleFormat(5));
            Assert.Equal("5% of 50%", "%d%% of %d%".FromCStyleFormat(5, 50));
        }

        [Fact]
        public void BitsBeyondTheSourceStayClear()
        {
            var bits = new BitArray(32);
            bits.FromUshort(0xFFFF);
            Assert.Equal(0xFFFFu, bits.ToUint());
            bits.FromByte(0x81);
            Assert.Equal(0x81u, bits.ToUint());
            var wide = new BitArray(64);
            wide.FromUint(1);
            Assert.Equal(1ul, wide.ToUlong());

            bits.CopyFrom(new BitArray(0));
            bits.CopyFrom(new bool[0]);
            Assert.Equal(0u, bits.ToUint());
        }
    }

    public class VersionCheckerTests : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "vc-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Root)) Directory.Delete(m_Root, true);
        }

        private VersionCheckerService CreateService()
        {
            var service = new VersionCheckerService();
            service.PathConfigFileDictionary["LatestVersionPath"] = m_Root;
            return service;
        }

        [Fact]
        public void LatestVersionIsTheHighestToolFolder()
        {
            foreach (var dir in new[] { "UtilityPackage_1.2.0", "UtilityPackage_1.10.1", "OtherTool_9.0.0" })
                Directory.CreateDirectory(Path.Combine(m_Root, dir));
            var service = CreateService();

            Assert.Equal(new Version(1, 10, 1), service.GetLatestVersion());
            Assert.Equal(CheckerStatusEnum.UpdateAvailable, service.IsLatestVersion(new Version(1, 2, 0)));
            Assert.Equal(CheckerStatusEnum.Latest, service.IsLatestVersion(new Version(1, 10, 1)));
        }

        [Fact]
        public void FoldersWithoutAVersionAreSkipped()
        {
            foreach (var dir in new[] { "UtilityPackage_5", "UtilityPackage_beta_2.0", "UtilityPackage_1.3" })
                Directory.CreateDirectory(Path.Combine(m_Root, dir));

            Assert.Equal(new Version(1, 3), CreateService().GetLatestVersion());
        }

        [Fact]
        public void VersionStringsCompareByNumber()
        {
            var service = CreateService();
            Assert.Equal(CheckerStatusEnum.Latest, service.CompareVersionsStrings("1.10", "1.9"));
            Assert.Equal(CheckerStatusEnum.UpdateAvailable, service.CompareVersionsStrings("1.9", "1.10"));
        }

        [Fact]
        public void MissingFolderFailsToCheck()
        {
            Assert.Equal(CheckerStatusEnum.FailedToCheck, CreateService().IsLatestVersion(new Version(1, 0)));
        }

        [Fact]
        public void DoNotShowAgainIsKeptPerToolAndVersion()
        {
            var service = CreateService();
            var tool = "vc-test-" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.False(service.IsDoNotShowAgain("1.0.0", tool));
                service.DoNotShowAgain("1.0.0", tool);
                Assert.True(service.IsDoNotShowAgain("1.0.0", tool));
                Assert.False(service.IsDoNotShowAgain("1.0.1", tool));
            }
            finally
            {
                Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), tool), true);
            }
        }
    }

    public class NicIdentifierTests
    {
        private readonly NicIdentification.Api.INicIdentifier m_Identifier = NicIdentifier.CreateNewNicIdentifier();

        [Fact]
        public void NamesFromTheDatabase()
        {
            Assert.Equal("HwA", m_Identifier.FindHwName(0x10));
            Assert.Equal("HwA-Jacket", m_Identifier.FindHwName(0x10, true));
            Assert.Equal("RfB-Cdb", m_Identifier.FindRfName(0x111, true));
            Assert.Equal(string.Empty, m_Identifier.FindHwName(0x99));
            Assert.Equal(string.Empty, m_Identifier.FindRfName(0x999));
        }

        [Fact]
        public void StepCorrections()
        {
            Assert.Equal("B0", m_Identifier.FindStepMac(new BuildMetadata { HwType = 0x35, HwStep = 2 }));
            Assert.Equal("C0", m_Identifier.FindStepMac(new BuildMetadata { HwType = 0x20, HwStep = 3 }));
            Assert.Equal("A0", m_Identifier.FindStepPhy(new BuildMetadata { HwType = 0x35, RfId = 0x111, RfStep = 0 }));
            Assert.Equal("Z0", m_Identifier.FindStep(255));
        }

        [Fact]
        public void FullBuildIsCheckedAgainstTheKnownBuilds()
        {
            var metadata = new BuildMetadata { HwType = 0x10, HwStep = 0, RfId = 0x105, RfStep = 1, BuildType = 1 };
            Assert.Equal("HwA.A0.RfA.B0-Release", m_Identifier.FindFullBuild(metadata));
            Assert.Equal("HwC.A0.RfB.A0-Debug", m_Identifier.FindFullBuild("9560"));
            Assert.Equal(string.Empty, m_Identifier.FindFullBuild("0000"));
            metadata.BuildType = 2;
            Assert.Throws<InvalidDataException>(() => m_Identifier.FindFullBuild(metadata));
        }
    }

    public interface IGreeterControl : IControl
    {
        string Greet();
    }

    [ControlItem("Greeter")]
    public class GreeterControl : IGreeterControl
    {
        public int BindCount;
        public string Greet() => "hello";
        public void OnBind(IMvcItemContainer mvcItemContainer) => BindCount++;
    }

    public class MvcContainerTests
    {
        [Fact]
        public void ItemsAreCreatedByTheirTagNames()
        {
            var container = MvcItemContainer.CreateNew();
            var greeter = container.GetControlItem<IGreeterControl>("Greeter");
            Assert.Equal("hello", greeter.Greet());
            Assert.Same(greeter, container.GetControlItem<IGreeterControl>("Greeter"));
            Assert.Equal(1, ((GreeterControl)greeter).BindCount);
            Assert.NotNull(container.GetModelItem<IInstanceProvider>("InstanceProvider"));
        }

        [Fact]
        public void UnknownNameIsRefused()
        {
            var container = MvcItemContainer.CreateNew();
            var error = Assert.ThrowsAny<Exception>(() => container.GetControlItem<IGreeterControl>("NoSuchItem"));
            Assert.Contains("NoSuchItem", error.ToString());
        }
    }
}
