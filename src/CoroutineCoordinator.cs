using System;
using System.Collections;

/// <summary>
/// Automates the somewhat odd usage pattern where you increment a counter when an operation starts and decrement the counter when an operation ends.
/// When an operation begins, increment OperationCount.
/// When an operation completes, decrement OperationCount.
/// When OperationCount hits zero, the next stage of the coroutine will run
/// </summary>
public class CoroutineCoordinator {
	private IEnumerator runningOperation;
	private int operationCount;
	
	public CoroutineCoordinator ()
	{
		// Starts at 1 so nothing runs before RunOperation; its decrement to 0 starts the first
		// stage.
		operationCount = 1;
	}

	public void RunOperation(IEnumerator operation) {
		if (runningOperation != null) {
			throw new InvalidOperationException("Reusing CoroutineCoordinators is not supported");
		}
		if (operation == null) {
			throw new ArgumentNullException("operation");
		}
		
		runningOperation = operation;
		OperationCount--;		
	}
	
	/// <summary>
	/// Decrementing the operation count to zero runs the next stage of the operation.
	/// </summary>
	/// <value>
	/// The operation count.
	/// </value>
	public int OperationCount {
		get {
			return operationCount;
		}
		set {
			operationCount = value;
			
			// if the number of operations is 0, continue running the operation
			if (operationCount == 0) {
				// Held at 1 while a stage runs so requests started and finished inside it cannot
				// trigger the next stage early.
				operationCount = 1;
				if (runningOperation.MoveNext()) {
					// Removes the hold; if no request is pending this runs the next stage at once,
					// and otherwise the last callback to finish does.
					OperationCount--;
				}
				else {
					// Finished: the count stays 0 and any further change that reaches 0 would call
					// MoveNext on an ended enumerator.
					operationCount = 0;
				}
			}
		}
	}
}
