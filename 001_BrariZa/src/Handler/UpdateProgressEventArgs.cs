/*
 * Update report: Status 1 for progress or 0 for failure, a message, total bytes and bytes sent.
 */
using System;
namespace BrariZa.Handler
{
	public class UpdateProgressEventArgs : EventArgs
	{
		public int Status { get; set; }

		public String Message { get; set; }

		public int TotalBytes { get; set; }

		public int Progress { get; set; }
	}
}
