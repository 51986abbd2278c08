/*
 * Exception with a settable flag, false until SetIsRecoverable is called, that handlers can read
 * after construction.
 */
using System;

namespace App.Exceptions
{
	internal class RecoverableException : Exception
	{
		private bool isRecoverable;
		
		public bool GetIsRecoverable()
		{
			return isRecoverable;
		}

		public void SetIsRecoverable(bool value)
		{
			isRecoverable = value;
		}

		public RecoverableException(string message)
			: base(message)
		{
		}
	}
}
