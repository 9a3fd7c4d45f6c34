// Stands in for MEFedMVVM's MEFedMVVM.Common.NotifyPropertyChangedBase: INotifyPropertyChanged with
// the property named by a lambda, OnPropertyChanged(() => Prop).
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MEFedMVVM.Common
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }
}
