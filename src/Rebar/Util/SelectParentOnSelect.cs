/*
 * An empty MonoBehaviour component with no fields or methods of its own.
 */
using UnityEngine;

namespace Rebar.Util {
  public class SelectParentOnSelect : MonoBehaviour {
  }
}
