/*
 * Checks rules that need no server: when a project or a selected unit counts as calculated from
 * the units' State values, how the Repeat extension on Task runs an action a fixed number of times
 * or until cancelled, and how the view model builds its dialog title from a name and the module
 * version.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BelviLix.Plugins.Dalvivia.ConnectionModule;
using Xunit;

namespace Dalvivia.ConnectionModule.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData((int)WebCallStateEnum.Done, true)]
        [InlineData((int)WebCallStateEnum.DoneWarnings, true)]
        [InlineData(0, false)]
        public void ProjectAndSelectedUnitCountAsCalculatedOnlyWhenDone(int state, bool calculated)
        {
            // Unit "7" stays at state 0, so the expectations show that one calculated unit is
            // enough for the project to count as calculated.
            RootProject project = new RootProject
            {
                Ahus = new List<Ahu> { new Ahu { AhuId = "7", State = 0 }, new Ahu { AhuId = "8", State = state } }
            };

            Assert.Equal(calculated, project.IsProjectCalculated);
            Assert.Equal(calculated, project.IsSelectedAhuCalculated("8"));
            Assert.False(project.IsSelectedAhuCalculated("7"));
        }

        [Fact]
        public void NoUnitsOrABlankOrUnknownIdIsNotCalculated()
        {
            RootProject project = new RootProject { Ahus = new List<Ahu> { new Ahu { AhuId = "8", State = (int)WebCallStateEnum.Done } } };

            Assert.False(new RootProject { Ahus = new List<Ahu>() }.IsProjectCalculated);
            Assert.False(new RootProject { Ahus = new List<Ahu>() }.IsSelectedAhuCalculated("8"));
            // A blank ID and an ID with no matching unit both give false, and so does a project
            // with no units.
            Assert.False(project.IsSelectedAhuCalculated(" "));
            Assert.False(project.IsSelectedAhuCalculated("9"));
        }

        [Fact]
        public void RepeatRunsALimitedActionThatOftenAndAnUnlimitedOneUntilCancelled()
        {
            int limitedRuns = 0;
            CancellationTokenSource limited = new CancellationTokenSource();
            // With a limit of 3, Repeat cancels the source itself after the third run; the wait
            // below checks for that cancellation, which the test never requests.
            new Task(() => Interlocked.Increment(ref limitedRuns)).Repeat(limited, TimeSpan.FromMilliseconds(10), 3);

            int unlimitedRuns = 0;
            CancellationTokenSource unlimited = new CancellationTokenSource();
            new Task(() => Interlocked.Increment(ref unlimitedRuns)).Repeat(unlimited, TimeSpan.FromMilliseconds(10));

            // Waits up to 10 seconds for both conditions: the limited run has finished and the
            // unlimited one has run more than five times.
            Assert.True(SpinWait.SpinUntil(() => limited.IsCancellationRequested && unlimitedRuns > 5, 10000));
            unlimited.Cancel();
            // The first pause lets any run already in progress finish; the second shows that the
            // count no longer grows after cancellation.
            Thread.Sleep(200);
            int afterCancel = unlimitedRuns;
            Thread.Sleep(200);

            Assert.Equal(3, limitedRuns);
            Assert.Equal(afterCancel, unlimitedRuns);
        }

        [Fact]
        public void DialogsTitleShowsTheNameOrTheFallbackWithTheModuleVersion()
        {
            Version v = typeof(DalviviaWebApplicationViewModel).Assembly.GetName().Version;
            // The title shows only Major.Minor.Build; a null name falls back to "BelviLix plugin".
            string version = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);

            Assert.Equal("Designer - " + version, new DalviviaWebApplicationViewModel("Designer", false).DialogsTitle);
            Assert.Equal("BelviLix plugin - " + version, new DalviviaWebApplicationViewModel(null, false).DialogsTitle);
        }
    }
}
