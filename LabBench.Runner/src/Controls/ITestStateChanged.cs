/*
 * Lets a control be notified when a test moves to a new TestState.
 */
using LabBench.Core;

namespace LabBench.Runner.Controls
{
    public interface ITestStateChanged
    {
        void StateChanged(TestState state);
    }
}
