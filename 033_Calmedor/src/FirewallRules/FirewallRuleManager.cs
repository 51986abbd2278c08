/*
 * Sends filtering rules to the NFAPI native library, deletes them and frees the library, logging
 * each step and turning the returned NF_STATUS into a retry, a log entry or an exception. Each Add
 * method first writes the rule's set fields as a debug line, then hands a closure over the native
 * call to TryWithExceptionCheck, which decides from the status whether to call again. The Delete
 * and Shutdown methods take an ignoreErrors flag that routes the call through SafeRunner.Catch.
 * The injected logger is the only state and also supplies the name used in error messages.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using App.Exceptions;
using Calmedor.Common;
using Calmedor.Common.Logging;
using nfapinet;

namespace FirewallRules
{
	internal class FirewallRuleManager
	{
		#region Logging
		/// <summary>
		/// Builds a "name: value; " list from just the fields that are set (non-zero, non-null or
		/// non-empty) and writes it as one debug line shaped like the native call.
		/// </summary>
		private void LogBindingRule(NF_BINDING_RULE pRule, int toHead)
		{
			StringBuilder logData = new StringBuilder();

			logData.Append("toHead: " + toHead + "; ");
			if (pRule.filteringFlag != 0)
			{
				logData.Append("filteringFlag: " + pRule.filteringFlag + "; ");
			}
			if (pRule.ip_family != 0)
			{
				logData.Append("ip_family: " + pRule.ip_family + "; ");
			}
			if (pRule.localIpAddress != null)
			{
				logData.Append("localIpAddress: " + new IPAddress(pRule.localIpAddress) + "; ");
			}
			if (pRule.localIpAddressMask != null)
			{
				logData.Append("localIpAddressMask: " + new IPAddress(pRule.localIpAddressMask) + "; ");
			}
			if (pRule.localPort != 0)
			{
				// Ports are held in network byte order, so the short cast plus NetworkToHostOrder
				// swaps them back for display: on a little-endian host port 443 is stored as
				// 0xBB01, and the swap gives 0x01BB, which is 443.
				logData.Append("localPort: " + IPAddress.NetworkToHostOrder((short)pRule.localPort) + "; ");
			}
			if (pRule.processId != 0)
			{
				logData.Append("processId: " + pRule.processId + "; ");
			}
			if (!String.IsNullOrEmpty(pRule.processName))
			{
				logData.Append("processName: " + pRule.processName + "; ");
			}
			if (pRule.protocol != 0)
			{
				logData.Append("protocol: " + pRule.protocol + "; ");
			}
			if (pRule.newLocalIpAddress != null)
			{
				logData.Append("newLocalIpAddress: " + new IPAddress(pRule.newLocalIpAddress) + "; ");
			}
			if (pRule.newLocalPort != 0)
			{
				logData.Append("newLocalPort: " + IPAddress.NetworkToHostOrder((short)pRule.newLocalPort) + "; ");
			}

			// "toHead" is always appended, so the builder is never empty; dropping the last
			// character removes the trailing space after the final semicolon.
			Logger.Debug("nf_addBindingRule(" + logData.ToString(0, logData.Length - 1));
		}
		/// <summary>
		/// Same pattern as LogBindingRule for NF_RULE_EX, adding direction, interface, remote
		/// address and mask, and redirect ports.
		/// </summary>
		private void LogExRule(NF_RULE_EX pRule, int toHead)
		{
			StringBuilder logData = new StringBuilder();

			logData.Append("toHead: " + toHead + "; ");
			if (pRule.direction != 0)
			{
				logData.Append("direction: " + pRule.direction + "; ");
			}
			if (pRule.filteringFlag != 0)
			{
				logData.Append(String.Format("filteringFlag: {0}; ", pRule.filteringFlag));
			}
			if (pRule.interfaceId != 0)
			{
				logData.Append("interfaceId: " + pRule.interfaceId + "; ");
			}
			if (pRule.ip_family != 0)
			{
				logData.Append("ip_family: " + pRule.ip_family + "; ");
			}
			if (pRule.localIpAddress != null)
			{
				logData.Append("localIpAddress: " + new IPAddress(pRule.localIpAddress) + "; ");
			}
			if (pRule.localIpAddressMask != null)
			{
				logData.Append($"localIpAddressMask: {new IPAddress(pRule.localIpAddressMask)}; ");
			}
			if (pRule.localPort != 0)
			{
				logData.Append("localPort: " + IPAddress.NetworkToHostOrder((short)pRule.localPort) + "; ");
			}
			if (pRule.processId != 0)
			{
				logData.Append("processId: " + pRule.processId + "; ");
			}
			if (pRule.protocol != 0)
			{
				logData.Append("protocol: " + pRule.protocol + "; ");
			}
			if (pRule.remoteIpAddress != null)
			{
				logData.Append("remoteIpAddress: " + new IPAddress(pRule.remoteIpAddress) + "; ");
			}
			if (pRule.remoteIpAddressMask != null)
			{
				logData.Append("remoteIpAddressMask: " + new IPAddress(pRule.remoteIpAddressMask) + "; ");
			}
			if (pRule.remotePort != 0)
			{
				logData.Append(String.Format("remotePort: {0}; ", IPAddress.NetworkToHostOrder((short)pRule.remotePort)));
			}
			if (pRule.toLocalPort != 0)
			{
				logData.Append(String.Format("toLocalPort: {0}; ", IPAddress.NetworkToHostOrder((short)pRule.toLocalPort)));
			}
			if (pRule.toRemotePort != 0)
			{
				logData.Append(String.Format("toRemotePort: {0}; ", IPAddress.NetworkToHostOrder((short)pRule.toRemotePort)));
			}
			if (!String.IsNullOrEmpty(pRule.processName))
			{
				logData.Append("processName: " + pRule.processName + "; ");
			}

			Logger.Debug("nf_addRuleEx(" + logData.ToString(0, logData.Length - 1));
		}
		/// <summary>
		/// Same fields as LogExRule except processName, for the plain NF_RULE call.
		/// </summary>
		private void LogRule(NF_RULE pRule, int toHead)
		{
			StringBuilder logData = new StringBuilder();

			logData.Append("toHead: " + toHead + "; ");
			if (pRule.direction != 0)
			{
				logData.Append(String.Format("direction: {0}; ", pRule.direction));
			}
			if (pRule.filteringFlag != 0)
			{
				logData.Append("filteringFlag: " + pRule.filteringFlag + "; ");
			}
			if (pRule.interfaceId != 0)
			{
				logData.Append("interfaceId: " + pRule.interfaceId + "; ");
			}
			if (pRule.ip_family != 0)
			{
				logData.Append("ip_family: " + pRule.ip_family + "; ");
			}
			if (pRule.localIpAddress != null)
			{
				logData.Append("localIpAddress: " + new IPAddress(pRule.localIpAddress) + "; ");
			}
			if (pRule.localIpAddressMask != null)
			{
				logData.Append("localIpAddressMask: " + new IPAddress(pRule.localIpAddressMask) + "; ");
			}
			if (pRule.localPort != 0)
			{
				logData.Append("localPort: " + IPAddress.NetworkToHostOrder((short)pRule.localPort) + "; ");
			}
			if (pRule.processId != 0)
			{
				logData.Append("processId: " + pRule.processId + "; ");
			}
			if (pRule.protocol != 0)
			{
				logData.Append("protocol: " + pRule.protocol + "; ");
			}
			if (pRule.remoteIpAddress != null)
			{
				logData.Append("remoteIpAddress: " + new IPAddress(pRule.remoteIpAddress) + "; ");
			}
			if (pRule.remoteIpAddressMask != null)
			{
				logData.Append("remoteIpAddressMask: " + new IPAddress(pRule.remoteIpAddressMask) + "; ");
			}
			if (pRule.remotePort != 0)
			{
				logData.Append(String.Format("remotePort: {0}; ", IPAddress.NetworkToHostOrder((short)pRule.remotePort)));
			}
			if (pRule.toLocalPort != 0)
			{
				logData.Append(String.Format("toLocalPort: {0}; ", IPAddress.NetworkToHostOrder((short)pRule.toLocalPort)));
			}
			if (pRule.toRemotePort != 0)
			{
				logData.Append(String.Format("toRemotePort: {0}; ", IPAddress.NetworkToHostOrder((short)pRule.toRemotePort)));
			}

			Logger.Debug($"nf_addRule({logData.ToString(0, logData.Length - 1)}");
		}
		#endregion

		/// <summary>
		/// Used for debug traces and errors; its Name is also the source of the text that
		/// GetCallerMethodName returns.
		/// </summary>
		private readonly ILogger Logger;

		public FirewallRuleManager(ILogger logger)
		{
			Logger = logger;
		}

		public ILogger GetLogger()
		{
			return Logger;
		}

		/// <summary>
		/// Logging comes before the native call, so the rule is traced even when the call ends in
		/// an exception.
		/// </summary>
		public void AddRule(NF_RULE pRule, int toHead)
		{
			LogRule(pRule, toHead);

			// The lambda captures pRule and toHead, so a retry inside TryWithExceptionCheck sends
			// the same rule again.
			TryWithExceptionCheck(() => NFAPI.nf_addRule(pRule, toHead), "nf_addRule");
		}

		public void AddRuleEx(NF_RULE_EX pRule, int toHead)
		{
			LogExRule(pRule, toHead);

			TryWithExceptionCheck(() => NFAPI.nf_addRuleEx(pRule, toHead), "nf_addRuleEx");
		}

		public void AddBindingRule(NF_BINDING_RULE pRule, int toHead)
		{
			LogBindingRule(pRule, toHead);

			TryWithExceptionCheck(() => NFAPI.nf_addBindingRule(pRule, toHead), "nf_addBindingRule");
		}

		/// <summary>
		/// Makes at most two calls: the first runs with retryIOError true and any retry passes
		/// false. Success returns; IO_ERROR and FAIL are retried once and then logged;
		/// INVALID_ENDPOINT_ID and unknown statuses are logged with Sentry at once, without a
		/// retry. Only NOT_INITIALIZED throws, after its retry also fails, so every other failure
		/// returns to the caller normally.
		/// </summary>
		private void TryWithExceptionCheck(Func<NF_STATUS> pFunction, string functionName, bool retryIOError = true)
		{
			NF_STATUS result = pFunction.Invoke();
			switch (result)
			{
				case NF_STATUS.NF_STATUS_SUCCESS:
					return;
				case NF_STATUS.NF_STATUS_IO_ERROR:
				case NF_STATUS.NF_STATUS_FAIL:
					if (retryIOError)
					{
						// The second attempt does its own logging or throwing, and the return
						// keeps the first attempt from logging the same failure again.
						TryWithExceptionCheck(pFunction, functionName, false);
						return;
					}
					else
						Logger.Error($"vpn_client: internal error adding nf rule - {GetCallerMethodName()}, status: {(int)result}, {functionName}");
					break;
				case NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID:
					Logger.ErrorWithSentry($"vpn_client: internal error adding nf rule - {GetCallerMethodName()}, status: {(int)result}, {functionName}");
					break;
				case NF_STATUS.NF_STATUS_NOT_INITIALIZED:
					if (retryIOError)
					{
						TryWithExceptionCheck(pFunction, functionName, false);
						return;
					}
					// Reached only on the second attempt, since the first attempt always retries;
					// callers see this exception rather than a log entry.
					throw new RecoverableException("install aborted");
				default:
					Logger.ErrorWithSentry($"vpn_client: unknown error adding nf rule - {GetCallerMethodName()}, status: {(int)result}, {functionName}");
					break;
			}

		}

		/// <summary>
		/// Works from the logger's name and not the call stack: it splits the name on dots, drops
		/// parts that parse as an int and joins the rest with underscores, so "Net.Filter.2.Rules"
		/// becomes "Net_Filter_Rules".
		/// </summary>
		private string GetCallerMethodName()
		{
			string[] classNames = Logger.Name.Split('.');
			string className = String.Join("_", classNames.Where((w) => !int.TryParse(w, out _)));
			return className;
		}

		private void DeleteRulesCore()
		{
			// The method group converts to Func<NF_STATUS>, so deletes follow the same retry and
			// logging rules as adds.
			TryWithExceptionCheck(NFAPI.nf_deleteRules, nameof(NFAPI.nf_deleteRules));
		}

		private void DeleteBindingRulesCore()
		{
			TryWithExceptionCheck(NFAPI.nf_deleteBindingRules, nameof(NFAPI.nf_deleteBindingRules));
		}

		/// <summary>
		/// With ignoreErrors, exceptions from nf_free are swallowed by SafeRunner.Catch; otherwise they
		/// reach the caller.
		/// </summary>
		public void Shutdown(bool ignoreErrors = false)
		{
			// The trace is written before nf_free on both paths.
			Logger.Debug("nf_free()");

			if (!ignoreErrors)
			{
				NFAPI.nf_free();
			}
			else
			{
				SafeRunner.Catch(NFAPI.nf_free);
			}
		}

		public void DeleteRules(bool ignoreErrors)
		{
			Logger.Debug("nf_deleteRules");

			// SafeRunner.Catch also swallows the RecoverableException thrown when the driver stays
			// uninitialized.
			if (ignoreErrors)
			{
				SafeRunner.Catch(DeleteRulesCore);
			}
			else
			{
				// Without ignoreErrors, only the RecoverableException from a driver that stays
				// uninitialized reaches the caller; other failed statuses are logged and the
				// method returns normally.
				DeleteRulesCore();
			}
		}

		/// <summary>
		/// Follows DeleteRules, but for binding rules, with the same ignoreErrors handling through
		/// SafeRunner.Catch.
		/// </summary>
		public void DeleteBindingRules(bool ignoreErrors)
		{
			Logger.Debug("nf_deleteBindingRules");

			if (ignoreErrors)
			{
				SafeRunner.Catch(DeleteBindingRulesCore);
			}
			else
			{
				// Any RecoverableException from the retry path passes straight to the caller here.
				DeleteBindingRulesCore();
			}
		}
	}
}
