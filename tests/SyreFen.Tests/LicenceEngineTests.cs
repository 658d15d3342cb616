/*
 * Pins what both licence wrappers, RegSys4 and RegSys, report in this build: the state is
 * UNREGISTERED, features are unavailable, and registering a serial is refused without changing the
 * state. Both are shared singletons, so every test sees the same instance.
 */
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using Xunit;

namespace SyreFen.Tests
{
    public class LicenceEngineTests
    {
        private const string Serial = "AAAAAA-BBBBBB-CCCCCC-DDDDDD-EEEEEE";

        [Fact]
        public void RegSys4_StateIsUnregisteredAndFeatureUnavailable()
        {
            Assert.Equal(RegSys4.ApplicationState.UNREGISTERED, RegSys4.Instance.AppState);
            Assert.False(RegSys4.Instance.IsFeatureAvailable("x"));
        }

        [Fact]
        public void RegSys4_RegisterSerialIsRefusedAndStateStaysUnregistered()
        {
            // RegSys4 signals the refusal by throwing RegSys4Exception.
            Assert.Throws<RegSys4Exception>(() => RegSys4.Instance.RegisterSerial(Serial));
            Assert.Equal(RegSys4.ApplicationState.UNREGISTERED, RegSys4.Instance.AppState);
        }

        /// <summary>
        /// Expected values follow from an unregistered engine: FEATURE and NFEATURE are false, so
        /// their NOT is true; RUNS is 0; ISACTIVE is false; GET STATE compares with the state name
        /// between @ signs.
        /// </summary>
        [Theory]
        [InlineData("TRUE", true)]
        [InlineData("NOT FEATURE(\"x\")", true)]
        [InlineData("NOT NFEATURE(\"x\")", true)]
        [InlineData("RUNS(\"x\") > 0", false)]
        [InlineData("RUNS(\"x\") = 0 AND NOT ISACTIVE", true)]
        [InlineData("(GET STATE) = @UNREGISTERED@", true)]
        [InlineData("(GET STATE) = @FULL@", false)]
        public void RegSys4_EvaluateConditionComputesTheEngineValues(string condition, bool expected)
        {
            Assert.Equal(expected, RegSys4.Instance.EvaluateCondition(condition));
        }

        [Fact]
        public void RegSys_IsLockedAndRegisterSerialIsRefused()
        {
            Assert.True(RegSys.Instance.IsLocked);
            Assert.Equal(RegSys.RegStates.UNREGISTERED, RegSys.Instance.RegState);
            // The older RegSys reports the refusal as KeyType.INVALID instead of throwing.
            Assert.Equal(RegSys.KeyType.INVALID, RegSys.Instance.registerSerial(Serial));
            Assert.Equal(RegSys.RegStates.UNREGISTERED, RegSys.Instance.RegState);
        }
    }
}
