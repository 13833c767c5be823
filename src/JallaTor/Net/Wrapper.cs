/*
 * Base for packet-serialized types; GetValue defaults to the instance itself.
 */
namespace JallaTor.Net
{
	public abstract class Wrapper
	{
		protected Wrapper()
		{
		}
		
		public abstract void Decode(Packet pck) ;
		
		public abstract void Encode(Packet pck);

		public virtual object GetValue()
		{
			return this;
		}	
	}
}
