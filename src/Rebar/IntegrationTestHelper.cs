using UnityEngine;

namespace Rebar{
	// Some helper methods that can be used in Integration Tests
	public class IntegrationTestHelper {

        private static string testRunnerName = "TestRunner";

        /// <summary>
        /// Keeps the runner alive across scene loads. If no active object has that name, the
        /// current integration test fails.
        /// </summary>
        public static void DontDestroyTestRunner()
        {   GameObject testRunner = GameObject.Find(testRunnerName); 
			if (testRunner != null) //make sure it exists first
            {   GameObject.DontDestroyOnLoad (testRunner); //then we can mark it as not being destroyed!
			}
			else{
				Debug.Log("Unable to mark the TestRunner so that it won't be destroyed. Failing test.");
				IntegrationTest.Fail();
			}
		}
		
		/// <summary>
		/// Same as DontDestroyTestRunner, for any object found by name.
		/// </summary>
		public static void DontDestroyTestObject(string TestObjectName)
        {   GameObject testObject = GameObject.Find(TestObjectName); 
			if (testObject != null) //make sure it exists first
            {   GameObject.DontDestroyOnLoad (testObject); //then we can mark it as not being destroyed!
			}
			else{
				Debug.Log("Unable to mark " + TestObjectName + " so that it won't be destroyed. Failing test.");
				IntegrationTest.Fail();
			}
		}
	}
}
