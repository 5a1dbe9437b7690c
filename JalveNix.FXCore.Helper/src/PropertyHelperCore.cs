/*
 * Resolves properties by reflection: a lambda such as x => x.Name becomes its PropertyInfo, and a
 * dotted path such as Address.City becomes the type found at its end; both generic classes work
 * the same way.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace JalveNix.FXCore.Helper
{
    public static class PropertyHelperCore<T>
    {
        public static PropertyInfo GetProperty<TValue>(
                       Expression<Func<T, TValue>> selector)
        {
            Expression body = selector;
            if (body is LambdaExpression)
            {
                body = ((LambdaExpression)body).Body;
            }
            // Only a bare member access is accepted; x => (object)x.Id has a Convert node and
            // throws InvalidOperationException.
            switch (body.NodeType)
            {
                case ExpressionType.MemberAccess:
                    // A field access passes the node check but fails this cast with
                    // InvalidCastException.
                    return (PropertyInfo)((MemberExpression)body).Member;
                default:
                    throw new InvalidOperationException();
            }
        }


    }

    public static class PropertyHelperCore
    {
        public static Type GetNestedPropertyType(Type type, string propertyPath)
        {
            var properties = propertyPath.Split('.');
            foreach (var prop in properties)
            {
                // Each segment is looked up on the type reached so far, so Order.Customer.Name
                // finds Customer on Order, then Name on Customer's type.
                var currentProp = type.GetProperty(prop);
                if (currentProp == null)
                    return null; // invalid path

                type = currentProp.PropertyType;
            }
            return type;

        }

    }

    public static class PropertyHelperGenericCore<T>
    {
        public static PropertyInfo GetProperty<TValue>(
                       Expression<Func<T, TValue>> selector)
        {
            Expression body = selector;
            if (body is LambdaExpression)
            {
                body = ((LambdaExpression)body).Body;
            }
            switch (body.NodeType)
            {
                case ExpressionType.MemberAccess:
                    return (PropertyInfo)((MemberExpression)body).Member;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
