/*
 * Callback signature taking a dataset name and returning a bool to whoever invokes it.
 */
namespace Cognito
{
	public delegate bool DatasetDeletedHandler(string datasetName);
}
