/*
 * Host and port pair naming a network endpoint to connect to.
 */
namespace rendalin.taltatro.pxgfutils
{
	public struct PxgfInputParams
	{
		public string Host
		{
			get;
			set;
		}

		public ushort Port
		{
			get;
			set;
		}
	}
}
