using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Xml;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils;
using BRINENOR.Utils.Windows;
using XmlExtensions = BRINENOR.Utils.Windows.XmlExtensions;

namespace BRINENOR.Shapes.Common.IO.Xml
{
    /// <summary>
    /// A helper class to perform the serialization of shapes.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// Determines whether the specified shape is of the specified type and invokes the actionToInvoke action
        /// </summary>
        /// <typeparam name="T">The type to check for.</typeparam>
        /// <param name="shape">The shape to check.</param>
        /// <param name="actionToInvoke">The action to invoke upon casting.</param>
        /// <returns>True if the written shape is of the specified type.</returns>
        public static Boolean InvokeWhenCastable<T>(IShape shape, Action<T> actionToInvoke)
            where T : class 
        {
            // Returns whether the cast succeeded, so callers can use one call both to run
            // type-specific code and to branch on the shape kind.
            var isOfSpecifiedType = false;

            var castShape = shape as T;
            if (castShape != null)
            {
                // The action runs only for a non-null instance of T; a null shape simply yields
                // false.
                actionToInvoke(castShape);
                isOfSpecifiedType = true;
            }

            return isOfSpecifiedType;
        }
    }
}
