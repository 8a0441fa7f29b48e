/*
 * Callback signature taking a dataset name and a Conflict, and returning a
 * Rebar.Saving.ConflictResolution choice.
 */
namespace Cognito
{
	public delegate Rebar.Saving.ConflictResolution ConflictHandler(string datasetName, Conflict conflict);
}
