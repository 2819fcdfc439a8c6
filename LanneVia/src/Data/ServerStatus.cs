/*
 * Plain data object carrying one flag, ServerIsBusy, with no logic.
 */
namespace LanneVia.Data
{
	public class ServerStatus
	{
		public bool ServerIsBusy { get; set; }
	}
}
