/*
 * Names four edges, numbered implicitly from 0 (Left) to 3 (Bottom) in declaration order.
 */
using System.Windows;

namespace sydeTix.Presentation.Utils
{
	public enum TaskBarEdge
	{
		Left,
		Top,
		Right,
		Bottom
	}
}
