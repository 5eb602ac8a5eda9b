using System;

namespace SolvoMex.Net.Errors
{
	/// <summary>
	/// A USB device that does not answer or refuses a command.
	/// </summary>
	public class DongleException : Exception
	{
		public DongleException(string message) : base(message) { }
		public DongleException(string message, Exception inner) : base(message, inner) { }
	}
}
