using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// Specifies what to do when play is called while the animation is already playing.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// Used when play is called on an object that is disabled.
		/// </summary>
		DoNothing,
		EnableThenPlay,
	}

	/// <summary>
	/// Which event will trigger the tween.
	/// </summary>

	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}
