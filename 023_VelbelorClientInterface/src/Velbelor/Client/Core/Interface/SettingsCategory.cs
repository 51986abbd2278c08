/*
 * Internal enum naming three settings categories; General, with value zero, is the default.
 */
namespace Velbelor.Client.Core.Interface
{
	internal enum SettingsCategory
	{
		General,
		Location,
		Bandwidth
	}
}
