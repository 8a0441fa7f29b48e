using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rebar.Util
{
  /// <summary>
  /// A function-backed variable value, which gets its
  /// current value from a getter each time it is read.
  /// </summary>
  public sealed class DelegateVariableValue : VariableValue
  {
    private readonly VariableGetter getter;

    public DelegateVariableValue( VariableGetter getter )
    {
      this.getter = getter;
    }

    public override double CurrentValue
    {
      // The getter runs on every read with no caching, so two reads may differ; a null getter
      // fails only when read.
      get
      {
        return getter();
      }
    }

    public override string ToString()
    {
      return CurrentValue.ToString();
    }
  }
}
