/*
 * A placeholder result that is neither completed nor failed, which TestContext.ResultExists treats
 * as absent.
 */
using LabBench.Export;
namespace LabBench.Core {
    public class NullResult : Result {
        public override bool Completed => false;

        public override bool Failed => false;

        public override DataObject GetData() => new DataStruct(ID, GetDestriptor());
    }
}
