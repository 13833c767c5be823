/*
 * Packet size constants: a 1 MiB maximum and 256-byte default.
 */
namespace JallaTor.Net
{
	public class NetDef
	{
		public const int PACKET_MAX_LEN = 1024*1024; //MB级别 
		public const int PACKET_DEFAULT_LEN = 256; //256字节
	}
}
