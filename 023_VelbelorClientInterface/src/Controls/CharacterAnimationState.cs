/*
 * Lists the character animation phases; None, with value zero, is the enum's default.
 */
namespace Velbelor.Client.Interface.Controls
{
	public enum CharacterAnimationState
	{
		None,
		AnimatingConnection,
		AnimatingToConnect,
		AnimatingToDisconnect,
		AnimatingToError,
		DismissingError
	}
}
