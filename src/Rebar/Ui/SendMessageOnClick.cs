/*
 * On OnClick, sends MethodName to Target with either StringArgument or IntArgument, as
 * UseStringArgument selects.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public class SendMessageOnClick : MonoBehaviour
	{
		public string	MethodName		= null;
		public Component	Target			= null;
		public int		IntArgument		= 0;
		public string	StringArgument	= null;

		public bool UseStringArgument = false;

		public void OnClick()
		{
			if (UseStringArgument)
				Target.SendMessage(MethodName, StringArgument);
			else
				Target.SendMessage(MethodName, IntArgument);
		}
	}
}
