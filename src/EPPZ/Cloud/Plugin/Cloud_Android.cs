/*
 * Android subclass of Cloud that adds nothing, inheriting all behaviour.
 */
using UnityEngine;

namespace EPPZ.Cloud.Plugin
{
	public class Cloud_Android : Cloud
	{
		
	}

}
