using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rebar.Util
{
  // Evaluates expressions in reverse polish notation, which can
  // be generated with the static method in this class.  Supports
  // assignment operators on variables and a list of built-in functions.
  public class Evaluator
  {
    public EvaluatorVariables Context { get; set; }
    public bool LogErrors { get; set; }

    /// <summary>
    /// Evaluate an expression in reverse polish notation
    /// </summary>
    public double Evaluate( string rpnExpression )
    {
      bool isConstant;
      double finalValue;
      // The success flag is discarded; every failure path leaves finalValue as NaN.
      Evaluate( rpnExpression, out finalValue, out isConstant, null );
      return finalValue;
    }

    private double GetVariable( string name, EvaluatorVariables evaluationContext )
    {
      // In validation mode variables read as 0; the caller has already marked the expression
      // non-constant.
      if ( dontEvaluateNonconstantExpressions )
      {
        return 0;
      }

      // Lookup order is the per-call context, then Context, then the global store.
      if ( evaluationContext != null && evaluationContext.HasVariable( name ) )
      {
        return evaluationContext[ name ];
      }

      if ( Context != null && Context.HasVariable( name ) )
      {
        return Context[ name ];
      }

      // Otherwise, return the built-in variable that will update over time
      return EvaluatorVariables.Instance[name];
    }

    /// <summary>
    /// This function evaluates the expression in RPN form, but it doesn't evaluate anything
    /// that either uses variables or functions that could have side effects.  Used to verify
    /// whether an expression is constant, and to validate the expression.
    /// </summary>
    public bool Validate( string rpnExpression, out double constantValue, out bool isConstant )
    {
      // Evaluate reads this flag rather than a parameter, so it must be cleared afterwards or
      // later Evaluate calls would keep reading variables as 0.
      dontEvaluateNonconstantExpressions = true;
      bool success = Evaluate( rpnExpression, out constantValue, out isConstant, null );
      dontEvaluateNonconstantExpressions = false;
      return success;
    }

    private bool dontEvaluateNonconstantExpressions = false;

    /// <summary>
    /// Evaluates a single RPN expression.
    /// Not thread safe.
    /// </summary>
    /// <param name="rpnExpression">An expression in reverse-polish notation</param>
    /// <param name="finalValue">New value for the expression</param>
    /// <param name="isConstant">Is the expression dependant on input variables and functions</param>
    /// <param name="evaluationContext">The context of variables, or null if internal store should be used</param>
    /// <returns>Returns true if the expression is valid</returns>
    public bool Evaluate( string rpnExpression, out double finalValue, out bool isConstant, EvaluatorVariables evaluationContext = null )
    {
      isConstant = true;
      finalValue = double.NaN;

      var stack = new Stack<double>();
      // Every token pushes exactly one entry here, null when it is not an assignable variable, so
      // this stack always has the same depth as the value stack.
      var lvalueStack = new Stack<string>();

      var postfix = rpnExpression.Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
      foreach ( var item in postfix )
      {
        if ( item.Length == 0 ) { continue; }

        string lvalueName = null;

        // Check for a sign prefix, and strip it.
        var actualToken = item;
        int sign = 1;
        // A lone "+" or "-" is an operator; only longer tokens carry a sign.
        if ( item.Length > 1 )
        {
          if ( item[ 0 ] == '+' || item[ 0 ] == '-' )
          {
            actualToken = item.Substring( 1 );
            sign = item[0] == '-' ? -1 : 1;
          }
        }

        // Is this a numeral?
        if ( actualToken[ 0 ] == '.' || char.IsDigit( actualToken[ 0 ] ) )
        {
          double num;
          if ( actualToken.StartsWith( "0x", StringComparison.InvariantCultureIgnoreCase ) )
          {
            int numInt;
            // AllowHexSpecifier rejects the "0x" prefix and signs, so both are stripped;
            // "0xFFFFFFFF" parses as -1 and nine or more digits fail.
            if ( !int.TryParse( actualToken.Substring( 2 ), System.Globalization.NumberStyles.AllowHexSpecifier, null, out numInt ) )
            {
              if ( LogErrors )
              {
                Log.W( "Cannot parse hexadecimal number - {0}", actualToken );
              }
              return false;
            }
            num = numInt;
          }
          else if ( !double.TryParse( item, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out num ) )
          {
            if ( LogErrors )
            {
              Log.W( "Cannot parse number - {0}", item );
            }
            return false;
          }
          stack.Push( num );
        }
        // Or a variable
        else if ( char.IsLetter( actualToken[ 0 ] ) || actualToken[ 0 ] == '_' )
        {
          isConstant = false;
          // A signed variable such as "-x" is a plain value, not an lvalue, so it cannot be
          // assigned to.
          if ( item.Length == actualToken.Length )
          {
            lvalueName = actualToken;
          }
          stack.Push( GetVariable( actualToken, evaluationContext ) * sign );
        }
        // Or an operator
        else
        {
          // A function with too few values on the stack falls through to the operator branch and
          // fails there.
          if ( IsFunction( actualToken )
               && stack.Count >= functionProperties[ actualToken ].ArgumentCount 
               )
          {
            if ( !functionProperties[ actualToken ].Constant )
            {
              isConstant = false;
            }

            // Check to see how many arguments the function has, and pop off that number from the stacks.
            int args = functionProperties[ actualToken ].ArgumentCount;

            for ( int k = 0; k < args; k++ )
            {
              lvalueStack.Pop();
            }

            // ... unless we don't want to evaluate the function ...
            if ( !dontEvaluateNonconstantExpressions || isConstant )
            {
              // The sign prefix applies to the result, so "-@abs" negates the absolute value.
              switch ( args )
              {
                case 0:
                  stack.Push( sign * nullaryFunctions[ actualToken ]() );
                  break;
                case 1:
                  stack.Push( sign * unaryFunctions[ actualToken ]( stack.Pop() ) );
                  break;
                case 2:
                  {
                    // The top of the stack is the last argument: "8 2 @log" calls Math.Log(8, 2)
                    // and gives 3.
                    var valB = stack.Pop();
                    var valA = stack.Pop();
                    stack.Push( sign * binaryFunctions[ actualToken ]( valA, valB ) );
                  }
                  break;
                case 3:
                  {
                    var valC = stack.Pop();
                    var valB = stack.Pop();
                    var valA = stack.Pop();
                    stack.Push( sign * ternaryFunctions[ actualToken ]( valA, valB, valC ) );
                  }
                  break;
              }
            }
            else
            {
              // isConstant covers every token read so far, so after any variable even a constant
              // function is skipped and replaced by 0.
              for ( int k = 0; k < args; k++ )
              {
                stack.Pop();
              }
              // Just evaluate the function to 0
              stack.Push( 0 );
            }
          }
          else if ( stack.Count >= OperandCount( item ) )
          {
            // If all operators are valid, they will always have enough arguments at this point.
            // Evaluate the operation.

            double res;
            bool successful;
            // Dispatch on item, not actualToken: sign stripping would have turned "-=" into "="
            // with sign -1.
            var operands = OperandCount( item );
            switch ( operands )
            {
              // Both branches were already evaluated, so assignments inside either branch always
              // take effect.
              case 3:
                // Ternary operator
                // operand1 ? operand2 : operand3
                double o3 = stack.Pop();
                double o2 = stack.Pop();
                double o1 = stack.Pop();

                // Pop off the matching lvalues.
                lvalueStack.Pop();
                lvalueStack.Pop();
                lvalueStack.Pop();

                res = ( o1 != 0 ) ? o2 : o3;
                successful = true;
                break;
              case 2:
                // Binary operator
                var res2 = stack.Pop();
                var res1 = stack.Pop();
                var lval2 = lvalueStack.Pop();
                var lval1 = lvalueStack.Pop();
                // The left operand's lvalue name is the assignment target; the right one is passed
                // along but never written to.
                res = ApplyOperator( item, res1, res2, lval1, lval2, ref evaluationContext, out successful );
                break;
              default:
                // Unary operator
                double val = stack.Pop();
                var lval = lvalueStack.Pop();
                res = ApplyOperator( item, val, 0, lval, null, ref evaluationContext, out successful );
                break;
            }

            if ( successful )
            {
              stack.Push( res );
            }
            else
            {
              // Bail
              return false;
            }
          }
          // Or fail
          else
          {
            if ( LogErrors )
            {
              Log.W( "Invalid token - {0}", actualToken );
            }
            return false;
          }
        }

        // If this expression is an lvalue, record its name in this stack, which corresponds to the actual stack.
        lvalueStack.Push( lvalueName );
      }

      // For best performance, compile the RPN and verify that it has no errors before entering this method.

      if ( stack.Count > 1 )
      {
        // Always bad
        if ( LogErrors )
        {
          Log.W( "Invalid expression; too many results - {0}", rpnExpression );
        }
        return false;
      }
      else if ( stack.Count < 1 )
      {
        if ( LogErrors )
        {
          Log.W( "Invalid expression; not enough results - {0}", rpnExpression );
        }
        return false;
      }

      finalValue = stack.Pop();
      // A NaN result, from division by zero or a function such as @sqrt of a negative, counts as
      // invalid.
      return !double.IsNaN( finalValue );
    }

    /// <summary>
    /// The context is passed by ref so that a context created by the first assignment is reused by
    /// later tokens of the same Evaluate call, where GetVariable reads it first.
    /// </summary>
    private double ApplyOperator( string op, double valA, double valB, string varA, string varB, ref EvaluatorVariables evaluationContext, out bool success )
    {
      success = true;

      switch ( op )
      {
        // Unary operators
        case "!":
          return ( valA == 0 ) ? 1 : 0;
        case "~":
          // Truncates toward zero first: 5.7 gives ~5, which is -6.
          return ~(int)valA;

        // Binary Operators
        case "+":
          return valA + valB;
        case "-":
          return valA - valB;
        case "%":
          // The sign follows the dividend: -7 % 3 gives -1.
          return valA % valB;
        case "*":
          return valA * valB;
        case "**":
          return Math.Pow( valA, valB );
        case "/":
          if ( valB != 0 )
          {
            return valA / valB;
          }
          else
          {
            if ( LogErrors )
            {
              Log.W( "Divide by zero" );
            }
            return double.NaN;
          }
        case "&":
          return (int)valA & (int)valB;
        case "&&":
          return ( valA != 0 && valB != 0 ) ? 1 : 0;
        case "^":
          return (int)valA ^ (int)valB;
        case "|":
          return (int)valA | (int)valB;
        case "||":
          return ( valA != 0 || valB != 0 ) ? 1 : 0;
        case "<<":
          // C# uses only the low 5 bits of an int shift count, so 1 << 33 gives 2.
          return (int)valA << (int)valB;
        case ">>":
          return (int)valA >> (int)valB;
        case ">":
          return ( valA > valB ) ? 1 : 0;
        case ">=":
          return ( valA >= valB ) ? 1 : 0;
        case "<":
          return ( valA < valB ) ? 1 : 0;
        case "<=":
          return ( valA <= valB ) ? 1 : 0;
        case "~=":
          // Absolute tolerance: 0.1 + 0.2 ~= 0.3 gives 1, but from magnitude 8 up adjacent doubles
          // differ by more than 1e-15, so it acts like ==.
          return ( Math.Abs( valA - valB ) < 1e-15 ) ? 1 : 0; // Approximate
        case "==":
          return ( valA == valB ) ? 1 : 0; // Exact
        case "!=":
          return ( valA != valB ) ? 1 : 0; // Exact

        // Assignment operators (lvalues)
        case "=":
        case "+=":
        case "-=":
        case "*=":
        case "/=":
        case "&=":
        case "|=":
          // Null when the left operand was a number, a signed variable or a computed result.
          if ( varA == null )
          {
            if ( LogErrors )
            {
              Log.W( "Value being assigned to is not an lvalue" );
            }
            success = false;
          }
          else
          {
            // Only bother manipulating the value if we're actually going to modify it
            if ( evaluationContext == null )
            {
              evaluationContext = new EvaluatorVariables();
            }

            // Compound forms run the one-character operator first: with x = 4, "x 3 +=" stores and
            // returns 7.
            if ( op != "=" )
            {
              // Apply the operation as a binary operator on the lvalues, ignoring the right-hand lvalue, and storing
              // the result in the left-hand (always) lvalue.
              valB = ApplyOperator( op.Substring( 0, 1 ), valA, valB, null, null, ref evaluationContext, out success );
            }

            // The stored value is also returned, so a chain like "a b 5 = =" assigns 5 to both.
            evaluationContext.SetVariable( varA, valB );
          }
          return valB;

        // Comma operator
        // Parameter-specific, gives the last parameter as the value of the infix expression.
        case ",":
          // The left value is discarded.
          return valB;

        // Unknown operator
        default:
          if ( LogErrors )
          {
            Log.W( "Invalid operator - {0}", op );
          }
          success = false;
          return 0;
      }
    }

    /// <summary>
    /// Unknown tokens count as binary and are rejected later by ApplyOperator.
    /// </summary>
    private static int OperandCount( string op )
    {
      switch ( op )
      {
        case "?":
          return 3;

        case "!":
        case "~":
          // Unary operators
          return 1;

        default:
          // Binary operators = 2
          return 2;
      }
    }

    private struct FunctionProperties
    {
      public readonly int ArgumentCount;
      public readonly bool Constant;

      public FunctionProperties( int count, bool constant )
      {
        ArgumentCount = count;
        Constant = constant;
      }
    }

    private static Dictionary<string, Func<double>> nullaryFunctions = new Dictionary<string, Func<double>>()
    {
      {"@rand", () => Random.value}
    };
    private static Dictionary<string, Func<double, double>> unaryFunctions = new Dictionary<string, Func<double, double>>()
    {
      {"@abs", Math.Abs},
      {"@floor", Math.Floor},
      {"@ceil", Math.Ceiling},
      {"@sqrt", Math.Sqrt},
      {"@sin", Math.Sin},
      {"@cos", Math.Cos},
      {"@tan", Math.Tan},
      {"@asin", Math.Asin},
      {"@acos", Math.Acos},
      {"@atan", Math.Atan},
      {"@sign", val => Math.Sign( val )},
      {"@round", Math.Round},
      {"@log10", Math.Log10},
      {"@ln", Math.Log},
    };
    private static Dictionary<string, Func<double, double, double>> binaryFunctions = new Dictionary<string, Func<double, double, double>>()
    {
      {"@min", Math.Min},
      {"@max", Math.Max},
      {"@atan2", Math.Atan2},
      {"@log", Math.Log},
      {"@pingPong", (val, max) => Mathd.PingPong( val, max )},
      {"@repeat", (val, max) => Mathd.Repeat( val, max )},
    };
    private static Dictionary<string, Func<double, double, double, double>> ternaryFunctions = new Dictionary<string, Func<double, double, double, double>>()
    {
      {"@clamp", (val, min, max) => Mathd.Clamp( val, min, max )},
      {"@lerp", (a, b, t) => Mathd.Lerp( a, b, t )},
      {"@inverseLerp", (a, b, value) => Mathd.InverseLerp( a, b, value )},
    };
    private static Dictionary<string, FunctionProperties> functionProperties;

    static Evaluator()
    {
      int level = 0;
      functionProperties = new Dictionary<string, FunctionProperties>();
      foreach ( var dict in new System.Collections.IDictionary[] { nullaryFunctions, unaryFunctions, binaryFunctions, ternaryFunctions } )
      {
        foreach ( string name in dict.Keys )
        {
          functionProperties.Put( name, new FunctionProperties( level, level > 0 ) );
        }
        level++;
      }
    }

    /// <summary>
    /// Names must start with "@", have at least one more character and not already be registered.
    /// </summary>
    private static void CheckFunctionName( string name )
    {
      if ( name == null )
      {
        throw new NullReferenceException( "No function name provided" );
      }
      if ( functionProperties.ContainsKey( name ) )
      {
        throw new ArgumentException( "Function" + name + " is already defined" );
      }
      if ( !name.StartsWith( "@" ) || name.Length < 2 )
      {
        throw new ArgumentException( "Function names must begin with an @ followed by at least one other character", "name" );
      }
    }

    /// <summary>
    /// Register a new function for evaluation, for 0 arguments
    /// </summary>
    public static void AddFunction( string name, Func<double> function, bool constant = true )
    {
      CheckFunctionName( name );
      nullaryFunctions[ name ] = function;
      functionProperties[ name ] = new FunctionProperties( 0, constant );
    }

    /// <summary>
    /// Register a new function for evaluation, for 1 argument
    /// </summary>
    public static void AddFunction( string name, Func<double, double> function, bool constant = true )
    {
      CheckFunctionName( name );
      unaryFunctions[ name ] = function;
      functionProperties[ name ] = new FunctionProperties( 1, constant );
    }

    /// <summary>
    /// Register a new function for evaluation, for 2 arguments
    /// </summary>
    public static void AddFunction( string name, Func<double, double, double> function, bool constant = true )
    {
      CheckFunctionName( name );
      binaryFunctions[ name ] = function;
      functionProperties[ name ] = new FunctionProperties( 2, constant );
    }

    /// <summary>
    /// Register a new function for evaluation, for 3 arguments
    /// </summary>
    public static void AddFunction( string name, Func<double, double, double, double> function, bool constant = true )
    {
      CheckFunctionName( name );
      ternaryFunctions[ name ] = function;
      functionProperties[ name ] = new FunctionProperties( 3, constant );
    }
    private static bool IsFunction( string op )
    {
      return functionProperties.ContainsKey( op );
    }

    /// <summary>
    /// Results: "," 1, assignments 2, "?" and ":" 3, "||" 4, "&amp;&amp;" 5, "|" 6, "^" 7, "&amp;"
    /// 8, equality 9, comparison 10, shifts 11, "+" "-" 12, "*" "/" "%" 13, "**" 14, "!" "~" 15.
    /// "(" and unknown tokens get 0.
    /// </summary>
    private static int Precedence( string op )
    {
      // Higher numbers have higher precedence

      int prec = 0;

      // Function names bind tighter than any operator, so an arriving operator pops a pending
      // function name first.
      if ( IsFunction( op ) )
      {
        return int.MaxValue;
      }

      switch ( op )
      {
        case "!":
        case "~":
          prec += 1;
          goto case "**";
        
        case "**":
          prec += 1;
          goto case "*";
        
        case "*":
        case "/":
        case "%":
          prec += 1;
          goto case "+";
        
        case "+":
        case "-":
          prec += 1;
          goto case "<<";
        
        case "<<":
        case ">>":
          prec += 1;
          goto case "<";
        
        case "<":
        case "<=":
        case ">":
        case ">=":
          prec += 1;
          goto case "==";

        case "==":
        case "~=":
        case "!=":
          prec += 1;
          goto case "&";

        case "&":
          prec += 1;
          goto case "^";

        case "^":
          prec += 1;
          goto case "|";
        
        case "|":
          prec += 1;
          goto case "&&";

        case "&&":
          prec += 1;
          goto case "||";

        case "||":
          prec += 1;
          goto case "?";

        case "?":
        case ":":
          prec += 1;
          goto case "=";

        case "=":
        case "+=":
        case "-=":
        case "*=":
        case "/=":
        case "&=":
        case "|=":
          prec += 1;
          goto case ",";

        case ",":
          prec += 1;
          break;
      }

      return prec;
    }

    private static bool HasHigherPrecedence( string cur, string test )
    {
      // An operator of equal precedence is popped only for left-associative operators: a - b - c
      // becomes (a - b) - c, while a = b = c becomes a = (b = c).
      int testPrec = Precedence( test );
      int curPrec = Precedence( cur );
      return testPrec > curPrec || ( testPrec == curPrec && IsLeftAssociative( cur ) );
    }

    private static bool IsLeftAssociative( string op )
    {
      int prec = Precedence( op );
      return prec == 1 || ( prec >= 4 && prec <= 13 );
    }

    private static bool IsValidOp( string op )
    {
      return Precedence( op ) != 0;
    }

    /// <summary>
    /// True while a longer operator could still match; "@" names may keep growing through
    /// identifier characters.
    /// </summary>
    private static bool CanBeValidOp( string op )
    {
      if ( op.Length < 2 )
      {
        // Unsurprising
        return true;
      }
      if ( op.StartsWith( "@" ) )
      {
        // After the @, function names must contain only letters, numbers and underscores.
        bool isPrefix = true;
        foreach ( var c in op )
        {
          if ( !isPrefix && !char.IsLetterOrDigit( c ) && c != '_' )
          {
            return false;
          }
          isPrefix = false;
        }
        return true;
      }
      return false;
    }

    private enum InfixParseTokenType {
      None,
      PartialArgument,
      Argument,
      Operator,
      Function,
      ParameterSeparator
    }

    /// <summary>
    /// Stops at "(" and leaves it on the stack.
    /// </summary>
    private static void EndInfixParentheses( Stack<string> operators, StringBuilder outStr )
    {
      while ( operators.Count > 0 && operators.Peek() != "(" )
      {
        outStr.Append( ' ' );
        outStr.Append( operators.Pop() );
      }
    }

    private static void ParameterStart( InfixParseTokenType lastParsed, Stack<string> operators, StringBuilder outStr )
    {
      if ( lastParsed == InfixParseTokenType.ParameterSeparator )
      {
        // This is a parameter separator
        EndInfixParentheses( operators, outStr );
        outStr.Append( ' ' );
      }
    }

    /// <summary>
    /// Output tokens are separated by single spaces: "2 * (3 + 4)" gives "2 3 4 + *".
    /// </summary>
    public static string ConvertInfixToRPN( string infix )
    {
      var outStr = new StringBuilder();
      var operators = new Stack<string>();
      // True for each open parenthesis that belongs to a function call; the bottom false entry
      // stands for top level.
      var isFunction = new Stack<bool>();
      isFunction.Push( false );
      var lastParsed = InfixParseTokenType.None;

      int len = infix.Length;
      for ( int i = 0; i < len; i++ )
      {
        char curChar = infix[ i ];

        // A function name not followed by parentheses is used as a value on its own.
        if (
          lastParsed == InfixParseTokenType.Function &&
          curChar != ' ' && curChar != '('
          )
        {
          lastParsed = InfixParseTokenType.Argument;
          outStr.Append( ' ' );
          outStr.Append( operators.Pop() );
        }

        switch ( curChar )
        {
          // Handle the comma separator specially
          case ',':
            // Inside a function call a comma separates arguments like a space; elsewhere it is the
            // comma operator.
            if ( isFunction.Peek() )
            {
              goto case ' ';
            }
            goto case '!'; // Treat as an operator

          // The trickiest class here is +-, which can be unary or binary.
          case '+':
          case '-':
            // If this is preceded by an operator or if it's at the start, it's a sign and not a subtraction.
            if (lastParsed == InfixParseTokenType.Operator || 
              lastParsed == InfixParseTokenType.Function ||
              lastParsed == InfixParseTokenType.None)
            {
                goto default; // Treat as a sign prefix of the argument
            }
            goto case '%'; // Treat as usual
          case '!':
          case '~':
          case '@': // Used as part of a function, or on its own as a prefix operator
            ParameterStart( lastParsed, operators, outStr );
            goto case '%'; // Treat as usual
          case '%':
          case '&':
          case '*':
          case '/':
          case ':':
          case '<':
          case '=':
          case '>':
          case '?':
          case '|':
          case '^':
            lastParsed = (curChar == '@') ? InfixParseTokenType.Function : InfixParseTokenType.Operator;
            var op = curChar.ToString();
            // Longest match: in "x+=1" the scan takes "+=", then stops at "+=1".
            for ( int k = 2; k <= ( len - i ); k++ )
            {
              var str = infix.Substring( i, k );
              if (IsValidOp( str) )
              {
                op = str;
              }
              else if ( !CanBeValidOp(str) )
              {
                break;
              }
            }
            i += op.Length - 1;
            // "(" has precedence 0, so popping never passes an open parenthesis.
            while ( operators.Count > 0 && HasHigherPrecedence( op, operators.Peek() ) )
            {
              outStr.Append( ' ' );
              outStr.Append( operators.Pop() );
            }
            outStr.Append( ' ' );
            operators.Push( op );
            break;
          case '(':
            ParameterStart( lastParsed, operators, outStr );
            isFunction.Push( lastParsed == InfixParseTokenType.Function );
            lastParsed = InfixParseTokenType.None;
            operators.Push( curChar.ToString() );
            break;
          case ')':
            lastParsed = InfixParseTokenType.Argument;
            EndInfixParentheses( operators, outStr );
            if ( operators.Count > 0 ) {
              operators.Pop();
            }
            // The function name sits directly below its "(" and goes out after its arguments.
            if ( operators.Count > 0 && isFunction.Peek() )
            {
              outStr.Append( ' ' );
              outStr.Append( operators.Pop() );
            }
            // The bottom entry is kept so an unmatched ")" cannot empty the stack.
            if ( isFunction.Count > 1 ) {
              isFunction.Pop();
            }
            break;
          case ' ':
            // A space after an argument inside a function ends that argument; after a sign no
            // space is written, so "- 3" becomes "-3".
            if ( lastParsed == InfixParseTokenType.Argument && isFunction.Peek())
            {
              lastParsed = InfixParseTokenType.ParameterSeparator;
            }
            else if ( lastParsed != InfixParseTokenType.PartialArgument )
            {
              outStr.Append( ' ' );
            }
            break;
          default:
            ParameterStart( lastParsed, operators, outStr );

            // A sign stays attached to the argument that follows it.
            lastParsed = ( curChar == '-' || curChar == '+' )
              ? InfixParseTokenType.PartialArgument
              : InfixParseTokenType.Argument;

            outStr.Append( curChar );
            break;
        }
      }

      // Flush the remaining operators to the output.
      while ( operators.Count > 0 )
      {
        outStr.Append(' ');
        outStr.Append(operators.Pop());
      }

      // The `:` of a conditional only separates operands; the `?` does the work.
      outStr.Replace(":", " ");

      // Get rid of double spaces

      var length = outStr.Length;
      var previousLength = length + 1;

      // Repeats until a pass leaves the length unchanged; the +1 forces at least one pass, and
      // four spaces collapse to two, then one.
      while ( length != previousLength )
      {
        previousLength = length;
        length = outStr.Replace( "  ", " " ).Length;
      }

      return outStr.ToString().Trim();
    }
  }
}
