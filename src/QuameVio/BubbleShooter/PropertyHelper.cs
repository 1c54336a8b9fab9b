using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuameVio.BubbleShooter
{
	/// <summary>Names a property through an expression, so a renamed property keeps its mappings right.</summary>
	public static class PropertyHelper<T>
	{
		public static PropertyInfo GetProperty<TValue>(Expression<Func<T, TValue>> selector)
		{
			Expression body = selector.Body;
			if (body is UnaryExpression unary)
			{
				body = unary.Operand;
			}
			return (PropertyInfo)((MemberExpression)body).Member;
		}
	}
}
