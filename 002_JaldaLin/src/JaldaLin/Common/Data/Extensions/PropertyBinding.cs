using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Threading;

namespace JaldaLin.Common.Data.Extensions
{
    /// <summary>
    /// The source half of a binding; <see cref="To"/> names the target and starts following the source
    /// </summary>
    public class PropertyBinding<T>
    {
        private readonly Expression<Func<T>> _source;
        private readonly bool _backwards;
        private readonly Action<string> _notifyChanged;

        /// <param name="source">the property followed, read through its owner's change notification</param>
        /// <param name="backwards">true to write the source's value into the target, false to report the target as changed</param>
        /// <param name="notifyChanged">reports a property of the binding's owner as changed</param>
        public PropertyBinding(Expression<Func<T>> source, bool backwards, Action<string> notifyChanged)
        {
            _source = source;
            _backwards = backwards;
            _notifyChanged = notifyChanged;
        }

        /// <summary>
        /// Whenever the source changes, the target is reported as changed (forwards) or is set to the source's value (backwards, which also sets it now)
        /// </summary>
        public void To(Expression<Func<T>> target)
        {
            var targetMember = (MemberExpression)target.Body;
            Action update;

            if (_backwards)
            {
                var read = _source.Compile();
                var owner = Evaluate(targetMember.Expression);
                var property = (PropertyInfo)targetMember.Member;
                update = () => OnOwnerThread(owner, () => property.SetValue(owner, read()));
                update();
            }
            else
            {
                update = () => _notifyChanged(targetMember.Member.Name);
            }

            var sourceMember = (MemberExpression)_source.Body;
            if (Evaluate(sourceMember.Expression) is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == sourceMember.Member.Name)
                    {
                        update();
                    }
                };
            }
        }

        private static object Evaluate(Expression expression)
        {
            return expression == null ? null : Expression.Lambda(expression).Compile().DynamicInvoke();
        }

        private static void OnOwnerThread(object owner, Action action)
        {
            if (owner is DispatcherObject ui && !ui.CheckAccess())
            {
                ui.Dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
