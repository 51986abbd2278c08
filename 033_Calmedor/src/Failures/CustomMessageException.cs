/*
 * An exception type, visible only within its assembly, that carries just the message passed to its
 * constructor.
 */
using System;
namespace Failures
{
	internal class CustomMessageException : Exception
	{
		public CustomMessageException(string message)
			: base(message)
		{
		}
	}
}
