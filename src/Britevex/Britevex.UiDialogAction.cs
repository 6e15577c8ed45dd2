/*
 * Pairs a main callback with a follow-up that runs only while a dialog is attached; the generic
 * form hands the same single argument to both.
 */
using System;
using UnityEngine;

namespace Britevex
{
	public class UiDialogAction
	{
		public UiDialog Dialog;
		public Action Action;
		public Action Update;

		public void Call()
		{
			Action?.Invoke();

			// Action always runs first, even with no dialog; Update runs after it and only when
			// Dialog and Update are both set.
			if (Dialog != null && Update != null)
			{
				Update();
			}
		}

		public static UiDialogAction Create(UiDialog dialog, Action action, Action update)
		{
			return new UiDialogAction
			{
				Dialog = dialog,
				Action = action,
				Update = update
			};
		}
	}

	public class UiDialogAction<T>
	{
		public UiDialog Dialog;
		public Action<T> Action;
		public Action<T> Update;

		public void Call(T v)
		{
			Action?.Invoke(v);

			if (Dialog != null && Update != null)
			{
				Update(v);
			}
		}

		public static UiDialogAction<T> Create(UiDialog dialog, Action<T> action, Action<T> update)
		{
			return new UiDialogAction<T>
			{
				Dialog = dialog,
				Action = action,
				Update = update
			};
		}
	}
}
