/*
 * Extension methods that search a WPF visual tree depth-first for descendants of a given type,
 * either returning the first match or passing each match to a callback.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SymeLor
{
    public static class UIElementExtensions
    {
        /// <summary>
        /// 获取父控件中的第一个指定子控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Each child is tested before its own subtree, and that subtree is searched fully
                // before the next sibling, so the result is the first match in pre-order.
                T result = child as T;
                if (result != null)
                {
                    return result;
                }
                result = FindVisualChild<T>(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// 遍历父控件中的每个指定子控件，并用 action 处理
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="action"></param>
        public static void FindVisualChildren<T>(this DependencyObject parent, Action<T> action) where T : DependencyObject
        {
            if (parent == null || action == null)
            {
                return;
            }
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                //会查找所有子级控件
                var child = VisualTreeHelper.GetChild(parent, i);
                // A matching child is passed to the action but its own descendants are not
                // searched, so a T nested inside another T is skipped. Only children that do not
                // match are descended into.
                T result = child as T;
                if (result != null)
                {
                    action(result);
                }
                else
                {
                    FindVisualChildren(child, action);
                }
            }
        }
    }
}
