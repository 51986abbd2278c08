/*
 * Returns true only when the email is non-empty and MailAddress parses it without throwing a
 * FormatException.
 */
using System;
using System.Net.Mail;

namespace Calmedor.Common.GUI.Helpers
{
	public abstract class EmailValidatorHelper
	{
		public static bool Validate(string email)
		{
			if (string.IsNullOrEmpty(email))
			{
				return false;
			}

			bool rs;

			try
			{
				_ = new MailAddress(email).Address;
				rs = true;
			}
			catch (FormatException)
			{
				rs = false;
			}

			return rs;
		}
	}
}
