/*
 * Declares an empty component with no fields, methods or behaviour.
 */
using UnityEngine;

namespace Rebar.Ui {
	public class RendererLayer : MonoBehaviour {}
}
