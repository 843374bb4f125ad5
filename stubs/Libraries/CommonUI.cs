// Stand-in for the maker's common WPF library: the keyboard-focus contract, an observable value
// and a helper that calls a non-public method.
using System;
using System.ComponentModel;
using System.Reflection;

namespace ZalriLio.SQLPrompt.CommonUI.Wpf
{
    public interface IWpfKeyboardFocusController
    {
        void TakeFocus(IntPtr windowHandle);
        void ReleaseFocus();
    }

    public sealed class Observable<T> : INotifyPropertyChanged
    {
        private T _value;

        public Observable(T value)
        {
            _value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}

namespace ZalriLio.SQLPrompt.CommonUI.Utils
{
    public static class ReflectionUtils
    {
        public static object CallMethod(object target, string methodName, params object[] args)
        {
            var method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method.Invoke(target, args);
        }
    }
}
