/*
 * Trial interface pairing a NeedToShow query with a Show method that takes notes text.
 */
namespace Velbelor.Client.Interface.Trial
{
	public interface ITrialController
	{
		bool NeedToShow();

		void Show(string notes);
	}
}
