/*
 * Keeps one shared table of named numeric variables for expressions to read. The static
 * constructor seeds a clock reading and math constants, then reserves those names so later calls
 * cannot replace or remove them. Values are constants, delegate-backed readings or parsed
 * equations that are evaluated on every read. The indexer tracks which names are being read, so a
 * read that re-enters the same name yields 0 with a warning instead of recursing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rebar.Util {
	/** Global permanently-in-scope place to store variables for Evaluator strings. */
	public sealed class EvaluatorVariables : IEnumerable, IEnumerable<KeyValuePair<string, VariableValue>> {
		/// <summary>
		/// Dots are absent from this list, which is why names such as "Math.PI" pass validation.
		/// </summary>
		private const string InvalidCharacters = " @~!%^&*()-+=/<>|,";
		
		private static EvaluatorVariables instance = new EvaluatorVariables();
		public static EvaluatorVariables Instance {
			get {
				return instance;
			}
		}
		
		static EvaluatorVariables() {
			instance.SetVariable ("Time.BestGuess", delegate() {
				return TimeUtil.ToSecondsSince1970(TimeUtil.BestGuessCurrentDateTime);
			});
			instance.SetVariable ("Math.PI", Math.PI);
			instance.SetVariable ("Math.E", Math.E);
			instance.SetVariable ("Math.Rad2Deg", 57.29577951308232);
			instance.SetVariable ("Math.Deg2Rad", 0.017453292519943295);
			
			// ReservedNames is still null while the seeding calls run, so CheckReserved lets them
			// through; only these five names become reserved.
			instance.ReservedNames = new HashSet<string> (instance.variables.Keys);
		}
		
		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			return this.variables.GetEnumerator();
		}

		
		public double this[string name] {
			get {
				// A name already in the set means the read re-entered itself, for example from
				// within its own CurrentValue.
				if (equatingVariables.Contains(name)) {
					Log.W("loop detected evaluating variable \"{0}\"", name);
					return 0;
				} else if (!variables.ContainsKey(name)) {
					return 0;
				} else {
					equatingVariables.Add(name);
					// The finally clears the mark even when evaluation throws, so a failed read
					// does not make later reads look like loops.
					try {
						var variableValue = variables[name];
						return variableValue.CurrentValue;
					} finally {
						equatingVariables.Remove(name);
					}
				}
			}
		}
		
		public static void ValidateVariableName(string name) {
			if (name.Length == 0)
				throw new ArgumentException("Zero-length variable name.", "name");
			// "_x1" passes, "1x" fails here, and "a b" fails below on the space.
			if (!char.IsLetter (name[0]) && name[0] != '_')
				throw new ArgumentException("Invalid variable name. Variable names must start with a letter or underscore.", "name");
			foreach (var invalidChar in InvalidCharacters)
				if (name.Contains(invalidChar.ToString())) 
					throw new ArgumentException ("Invalid variable name. Variable names cannot contain any of the following characters: \"" 
					                             + InvalidCharacters + "\"");
		}
		
		private HashSet<string> ReservedNames = null;
		private void CheckReserved(string name) {
			// A reserved name is rejected only while it is still in the table.
			if (this.ReservedNames != null && variables.ContainsKey(name) && ReservedNames.Contains(name)) {
				throw new ArgumentException("The variable name " + name + " is reserved.", name);
			}
		}
		
		private readonly Dictionary<string, VariableValue> variables = new Dictionary<string, VariableValue>();
		private readonly HashSet<string> equatingVariables = new HashSet<string>();
		public void SetVariable(string name, VariableValue value) {
			ValidateVariableName(name);
			CheckReserved(name);
			variables[name] = value;
		}
		
		public void SetVariable(string name, VariableGetter valueGetter) {
			ValidateVariableName(name);
			CheckReserved(name);
			variables[name] = new DelegateVariableValue(valueGetter);
		}
		
		/// <summary>
		/// No name validation here; removing an absent name does nothing.
		/// </summary>
		public void RemoveVariable(string name) {
			CheckReserved(name);
			variables.Remove (name);
		}

		public VariableValue GetVariable(string name) {
			VariableValue value;
			// Yields null when the name is absent, whereas the indexer yields 0.
			variables.TryGetValue(name, out value);
			return value;
		}
		public bool HasVariable(string name) {
			return variables.ContainsKey(name);
		}
		
		#region IEnumerable implementation
		public IEnumerator<KeyValuePair<string, VariableValue>> GetEnumerator ()
		{
			return this.variables.GetEnumerator();
		}
		#endregion
	}
	
	public abstract class VariableValue {
		private sealed class ConstantVariableValue : VariableValue {
			private readonly double value;
			public ConstantVariableValue(double d) {
				value = d;
			}
			
			public override double CurrentValue {
				get {
					return value;
				}
			}
			
			public override string ToString ()
			{
				return value.ToString ();
			}
		}
		
		private sealed class EquationVariableValue : VariableValue {
			private Evaluator myEvaluator;
			private readonly string rpnEquation;
			
			private EquationVariableValue(string rpnEquation, Evaluator anEvaluator) {
				// Equations parsed without an evaluator share a single static one.
				myEvaluator = anEvaluator ?? StaticEvaluator;
				this.rpnEquation = rpnEquation;
			}
			static Evaluator StaticEvaluator = new Evaluator();
			
			public static VariableValue Parse(string equation, Evaluator anEvaluator = null)
			{
				var rpnEquation = Evaluator.ConvertInfixToRPN(equation);
				bool isTrivial;
				double trivialResult;
				// Invalid input becomes a value that reads as 0. A trivial expression is stored as
				// its constant result, so later reads skip evaluation.
				bool validated = (anEvaluator ?? StaticEvaluator).Validate(rpnEquation, out trivialResult, out isTrivial);
				if (!validated) 
					return new InvalidVariableValue(equation);
				else if (isTrivial) 
					return new ConstantVariableValue(trivialResult);
				else
					return new EquationVariableValue(rpnEquation, anEvaluator);
			}
			
			public override double CurrentValue {
				get {
					// Re-evaluated on every read, so the result follows whatever the expression
					// reads.
					return myEvaluator.Evaluate(rpnEquation);
				}
			}
			public override string ToString ()
			{
				return string.Format("\"{0}\"; {1}", rpnEquation, this.CurrentValue);
			}
		}
		
		private sealed class InvalidVariableValue : VariableValue {
			private readonly string invalidData;
			
			public InvalidVariableValue(string invalidData) {
				this.invalidData = invalidData;
			}
			
			public override double CurrentValue {
				get {
					// The warning repeats on each read.
					Log.W("Invalid variable value: " + invalidData);
					return 0;
				}
			}

			public override string ToString ()
			{
				return "Invalid: " + invalidData;
			}
		}
		
		public abstract double CurrentValue { get; }
		
		public static VariableValue ParseEquation(string equation, Evaluator evaluator)
		{
			return VariableValue.EquationVariableValue.Parse(equation, evaluator);
		}
		
		
		/// <summary>
		/// Evaluates the value at conversion time; a null VariableValue throws
		/// NullReferenceException.
		/// </summary>
		public static implicit operator double (VariableValue value) {
			return value.CurrentValue;
		}
		
		public static implicit operator VariableValue(double d) {
			return new ConstantVariableValue(d);
		}
		
		/// <summary>
		/// Assigning a string parses it as an infix equation with the shared evaluator.
		/// </summary>
		public static implicit operator VariableValue(string equation) {
			return VariableValue.ParseEquation(equation, null);
		}
	}
}
