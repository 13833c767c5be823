/*
 * Logs, then forwards a command's opcode and packed payload to App.Instance.OnInvokeCommand.
 */
using JallaTor.Common;
using JallaTor.Application;

namespace JallaTor.Net
{
	class ClientInvoker
	{
		public static void Invoke(Command cmd)
		{
			Logger.LogMsg("ClientInvoker::Invoke()");
            App.Instance.OnInvokeCommand(cmd.Opcode, cmd.Pack);
		}
	}
}
