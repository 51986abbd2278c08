/*
 * Strategy interface with a single Execute method that takes no arguments and returns nothing.
 */
namespace Velbelor.Client.Interface.LaunchStrategy
{
	public interface IApplicationLaunchStrategy
	{
		void Execute();
	}
}
