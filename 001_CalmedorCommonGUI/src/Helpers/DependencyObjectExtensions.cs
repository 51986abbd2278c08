/*
 * Extension methods that walk the WPF visual or logical tree from a DependencyObject, either up to
 * the nearest ancestor of a given type or down through every descendant of that type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Calmedor.Common.GUI.Helpers
{
	public static class DependencyObjectExtensions
	{
		public static T FindVisualParent<T>(this DependencyObject e) where T : DependencyObject
		{
			while (true)
			{
				DependencyObject parentObject = VisualTreeHelper.GetParent(e);

				// The starting element itself is never tested, only its ancestors, and null comes
				// back once the root is passed with no match.
				if (parentObject == null)
				{
					return null;
				}

				if (parentObject is T parent)
				{
					return parent;
				}

				e = parentObject;
			}
		}

		public static T FindLogicalParent<T>(this DependencyObject e) where T : DependencyObject
		{
			while (true)
			{
				DependencyObject parentObject = LogicalTreeHelper.GetParent(e);

				if (parentObject == null)
				{
					return null;
				}

				if (parentObject is T parent)
				{
					return parent;
				}

				e = parentObject;
			}
		}

		public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject e) where T : DependencyObject
		{
			var depObj = e;
			if (depObj != null)
			{
				// Walks depth-first and lazily: each matching child is yielded before its own
				// descendants, and a null start yields nothing.
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					if (child is T)
					{
						yield return (T)child;
					}

					foreach (T childOfChild in FindVisualChildren<T>(child))
					{
						yield return childOfChild;
					}
				}
			}
		}
	}
}
