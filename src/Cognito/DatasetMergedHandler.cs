/*
 * Callback signature receiving one destination dataset name and an array of source dataset names.
 */
namespace Cognito
{
	public delegate void DatasetMergedHandler(string destinationDatasetName, string[] sourceDatasetNames);
}
