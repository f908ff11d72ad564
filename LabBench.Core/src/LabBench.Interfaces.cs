/*
 * CalculatedParameter registers with TestContext and compiles its script in InitializeContext.
 */
namespace LabBench.Core
{
	public interface ITestContextConsumer
	{
		void InitializeContext();
	}
}
