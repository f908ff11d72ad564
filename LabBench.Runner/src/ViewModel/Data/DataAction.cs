/*
 * Names the kinds of change that can be reported for a data collection.
 */
namespace LabBench.Runner.ViewModel.Data
{
    public enum DataAction
    {
        CLEARED,
        REPLACED,
        ADDED,
        DELETED
    }
}
