/*
 * Backs view model properties and commands with two name-keyed dictionaries, each under its own
 * lock. [CallerMemberName] supplies the key, so Get and Set must be called from inside the
 * property's own accessor to reach the same entry. Every RegCmd overload ends in the one that
 * builds a RelayCommand, which adds a repeat-click window, an optional exception handler and WPF's
 * requery event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace TeView.ViewModel.Base
{
    /// <summary>
    /// Property values and commands kept by name: the properties call Get and Set, the command
    /// properties call Cmd and, on the first get, RegCmd.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A name with nothing stored gives defaultValue, so Get&lt;string&gt;() before any Set
        /// returns null. A stored value of another type makes the cast throw InvalidCastException.
        /// </summary>
        protected T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
        {
            lock (_values)
            {
                object value;
                if (_values.TryGetValue(name, out value))
                {
                    return (T)value;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// onlyIfChanged skips an equal value; notify raises PropertyChanged for a stored one.
        /// </summary>
        protected void Set<T>(T value, bool notify = true, bool onlyIfChanged = true, [CallerMemberName] string name = null)
        {
            lock (_values)
            {
                object old;
                // Equals compares the boxed old and new values, so setting 5 over a stored 5
                // returns here without notifying. The first Set for a name always stores, because
                // nothing is found yet.
                if (onlyIfChanged && _values.TryGetValue(name, out old) && Equals(old, value))
                {
                    return;
                }
                _values[name] = value;
            }
            // notify false stores silently. The event is raised after the lock is released, so
            // other threads are not held while handlers run.
            if (notify)
            {
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Gives null until RegCmd has stored a command under the same name.
        /// </summary>
        protected ICommand Cmd([CallerMemberName] string name = null)
        {
            lock (_commands)
            {
                ICommand cmd;
                return _commands.TryGetValue(name, out cmd) ? cmd : null;
            }
        }

        /// <summary>
        /// With ignoreRepeat, a click within window of the last one that ran is ignored. An
        /// exception from the action goes to onException.
        /// </summary>
        protected ICommand RegCmd(Action<object> action, TimeSpan window = default(TimeSpan), bool ignoreRepeat = true,
            Action<Exception> onException = null, Func<object, bool> canExecute = null, [CallerMemberName] string name = null)
        {
            // ignoreRepeat false passes a zero window, which turns the repeat check off. The
            // default window is also zero, so ignoreRepeat only has an effect when a window is
            // given.
            ICommand cmd = new RelayCommand(action, ignoreRepeat ? window : TimeSpan.Zero, onException, canExecute);
            lock (_commands)
            {
                _commands[name] = cmd;
            }
            return cmd;
        }

        protected ICommand RegCmd(Action action, TimeSpan window = default(TimeSpan), bool ignoreRepeat = true,
            Action<Exception> onException = null, Func<object, bool> canExecute = null, [CallerMemberName] string name = null)
        {
            return RegCmd(o => action(), window, ignoreRepeat, onException, canExecute, name);
        }

        protected ICommand RegCmd(Action action, Action<Exception> actionException, [CallerMemberName] string name = null)
        {
            return RegCmd(o => action(), TimeSpan.Zero, false, actionException, null, name);
        }

        /// <summary>
        /// These two overloads run on every click, with no repeat window, and send errors to
        /// actionException. The generic one casts the parameter inside the wrapped action, so a
        /// wrong type is also caught and reaches actionException.
        /// </summary>
        protected ICommand RegCmd<T>(Action<T> action, Action<Exception> actionException, [CallerMemberName] string name = null)
        {
            return RegCmd(o => action((T)o), TimeSpan.Zero, false, actionException, null, name);
        }

        private class RelayCommand : ICommand
        {
            private readonly Action<object> _action;
            private readonly TimeSpan _window;
            private readonly Action<Exception> _onException;
            private readonly Func<object, bool> _canExecute;
            private DateTime _last = DateTime.MinValue;

            public RelayCommand(Action<object> action, TimeSpan window, Action<Exception> onException, Func<object, bool> canExecute)
            {
                _action = action;
                _window = window;
                _onException = onException;
                _canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged
            {
                // CanExecuteChanged is tied to CommandManager.RequerySuggested, so WPF asks
                // CanExecute again whenever it requeries, such as after input, without the command
                // raising anything itself.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return _canExecute == null || _canExecute(parameter);
            }

            public void Execute(object parameter)
            {
                DateTime now = DateTime.Now;
                // Example: with a 500 ms window, clicks at 0 ms and 300 ms run only once, and a
                // click at 600 ms runs again, because _last moves only when the action is started.
                if (now - _last < _window)
                {
                    return;
                }
                // _last is set before the action runs, so an action that throws still starts the
                // window.
                _last = now;
                try
                {
                    _action(parameter);
                }
                catch (Exception ex)
                {
                    if (_onException == null)
                    {
                        throw;
                    }
                    _onException(ex);
                }
            }
        }
    }
}
