/*
 * Boots the PureMVC side of the app. It binds notification names to command classes on the
 * AppFacade singleton, registers the start-up mediator, then starts text loading by sending
 * LoadPridetraText, and finally registers the account proxy. Every binding is made before the
 * first notification goes out, because a notification with no registered command runs no command.
 */
using JallaTor.Common;
using JallaTor.Data;
using JallaTor.Net;
using JallaTor.AppMediator;
using JallaTor.Application;

using PureMVC.Patterns;
using PureMVC.Interfaces;
using UnityEngine;

namespace JallaTor.Command
{
	/// <summary>
	/// 初始化命令，注册全部的proxy、command
	/// </summary>
	class AppStartUpCmd : SimpleCommand
	{
		public override void Execute (INotification notification)
		{
            if (App.ProfileLoadTime) UnityEngine.Debug.Log("AppStartUpCmd:Execute  time:" + Time.time);

			// 注册COMMAND
            AppFacade.Instance.RegisterCommand("UpgradeFinish", typeof(UpgradeFinishCmd));
			AppFacade.Instance.RegisterCommand("ExtractResource", typeof(ExtractResCmd));
			AppFacade.Instance.RegisterCommand("FetchVersionInfo", typeof(FetchVersionInfoCmd));
			AppFacade.Instance.RegisterCommand("FetchConfigInfo", typeof(FetchConfigInfoCmd));
			AppFacade.Instance.RegisterCommand("FetchServerURLInfo", typeof(FetchServerURLInfoCmd));
			AppFacade.Instance.RegisterCommand("LuaScriptStartUp", typeof(LuaScriptStartUpCmd));
			AppFacade.Instance.RegisterCommand("ExtractLuaScript", typeof(ExtractLuaScriptCmd));
            AppFacade.Instance.RegisterCommand("SaveVersion", typeof(SaveVersionCmd));
			AppFacade.Instance.RegisterCommand("LoadCSharpConf", typeof(LoadCSharpConfCmd));
			AppFacade.Instance.RegisterCommand("LoadDLL", typeof(LoadDllCmd));
			
			// Keys need not match class names, so LoadPridetraConfig runs LoadWelvimexConfig;
			// senders such as ConfFact's OnFinish must use the key string.
			AppFacade.Instance.RegisterCommand("LoadCSharpConfSuccess", typeof(LoadCSharpConfCmdSuccess));
			AppFacade.Instance.RegisterCommand("LoadPridetraConfig", typeof(LoadWelvimexConfig));
			AppFacade.Instance.RegisterCommand("LoadPridetraText", typeof(LoadTextCmd));
			AppFacade.Instance.RegisterCommand("ReloadLocalization", typeof(ReloadLocalization));
			
            // 注册MEDIATOR
            AppFacade.Instance.RegisterMediator(new StartUpMediator());

			AppFacade.Instance.SendNotification("LoadPridetraText");
        	// This proxy is registered after the notification above is sent, so it is not yet in
        	// the facade while that notification is dispatched.
        	AppFacade.Instance.RegisterProxy(new AccountInfoProxy());
		}
	}
}
