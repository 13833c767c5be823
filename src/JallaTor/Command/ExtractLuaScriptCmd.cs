/*
 * A PureMVC SimpleCommand subclass that adds nothing beyond an empty constructor.
 */
using UnityEngine;
using JallaTor.Common;
using UnityFramework.Resource;
using PureMVC.Interfaces;
using JallaTor.Data;

namespace JallaTor.Command
{
	public class ExtractLuaScriptCmd:PureMVC.Patterns.SimpleCommand
	{
		public ExtractLuaScriptCmd ()
		{
		}
	}
}
