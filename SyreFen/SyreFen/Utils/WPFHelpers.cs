/*
 * Lists an assembly's types in one namespace, and walks up the visual tree to the nearest ancestor
 * of a given type.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SyreFen.Utils
{
  public static class WPFHelpers
  {
      public static Type[] GetTypesInNamespace(Assembly assembly, string nameSpace)
      {

          return
            assembly.GetTypes()
                    .Where(t => string.Equals(t.Namespace, nameSpace, StringComparison.Ordinal))
                    .ToArray();
      }


      public static T FindAncestor<T>(DependencyObject dependencyObject) where T : class
      {
          var target = dependencyObject;
          // The loop starts at the parent, so the object itself is never returned; reaching the
          // root gives null.
          do
          {
              target = VisualTreeHelper.GetParent(target);
          }
          while (target != null && !(target is T));
          return target as T;
      }
    }
}
